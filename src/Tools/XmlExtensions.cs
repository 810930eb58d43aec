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
      string defaultVal = "";
      XElement temp = element.Element(name);
      return (temp != null) ? temp.Value : defaultVal;
    }

    public static string GetAttribute(this XElement element, string name)
    {
      string defaultVal = "";
      XAttribute temp = element.Attribute(name);
      return (temp != null) ? temp.Value : defaultVal;
    }
  }
}
