/*
 * Reads the text of a named child element or attribute, giving an empty string rather than null
 * when it is absent, so callers need no null check.
 */
namespace NorlaNix.Core.Tools
{
  using System;
  using System.Xml.Linq;

  public static class XmlExtensions
  {
    public static string GetElement(this XElement element, string name)
    {
      XElement child = element.Element(name);
      return (child != null) ? child.Value : "";
    }

    public static string GetAttribute(this XElement element, string name)
    {
      XAttribute attribute = element.Attribute(name);
      return (attribute != null) ? attribute.Value : "";
    }
  }
}
