/*
 * Wraps a profile XML document and, on construction, reads the solution GUID from the component-id
 * attribute of its first ManagedElement node. A document with no such node makes the constructor
 * throw, so every constructed Profile has a Solution.
 */
using System;
using System.Linq;
using System.Xml;


namespace ProfileEditorDLL.Models
{
  class Profile
  {
    internal Profile(XmlDocument profile)
    {
      this.ProfileXml = profile;
      Solution = ParseGuid(ProfileXml);
    }

    private Guid ParseGuid(XmlDocument profile)
    {
      var elements = profile.GetElementsByTagName("ManagedElement");
      var element = elements.Item(0);
      if (element != null)
      {
        var guid = element.Attributes["component-id"].Value;
        //Remove the quotations from around the guid if there are any
        return new Guid(guid.Trim(new[] { '\"' }));
      }
      throw new Exception("Invalid Profile!");
    }

    internal XmlDocument ProfileXml
    {
      get;
      private set;
    }

    internal Guid Solution
    {
      get;
      private set;
    }
  }
}
