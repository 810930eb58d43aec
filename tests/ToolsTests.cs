/*
 * These tests check the XML-to-JSON extension, typed JSON deserialization, and the XElement
 * helpers that read child elements and attributes as text.
 */
namespace NorlaNix.Core.Tests
{
  using System.Collections.Generic;
  using System.Xml;
  using System.Xml.Linq;
  using NorlaNix.Core.Tools;
  using Xunit;

  public class ToolsTests
  {
    [Fact]
    public void XmlDocumentBecomesJson()
    {
      XmlDocument document = new XmlDocument();
      document.LoadXml("<user id=\"7\"><name>Ann</name></user>");
      // The root name becomes the outer key, and attributes become properties prefixed with "@".
      Assert.Equal("{\"user\":{\"@id\":\"7\",\"name\":\"Ann\"}}", document.ToJsonString());
    }

    public class User
    {
      public string Name { get; set; }
      public List<int> Scores { get; set; }
    }

    [Fact]
    public void JsonBecomesATypedObject()
    {
      User user = NorlaNixJson.FromJsonString<User>("{\"Name\":\"Ann\",\"Scores\":[1,2]}");
      Assert.Equal("Ann", user.Name);
      // The JSON array fills the List<int> property.
      Assert.Equal(new[] { 1, 2 }, user.Scores);
    }

    [Fact]
    public void ElementAndAttributeGiveTheirTextOrEmpty()
    {
      XElement user = XElement.Parse("<user id=\"7\"><name>Ann</name></user>");
      Assert.Equal("Ann", user.GetElement("name"));
      Assert.Equal("7", user.GetAttribute("id"));
      // A missing element or attribute gives an empty string, not null.
      Assert.Equal("", user.GetElement("mail"));
      Assert.Equal("", user.GetAttribute("mail"));
    }
  }
}
