/*
 * Wraps the Profile under a component-id attribute. Assigning a new Profile marks the model as
 * changed.
 */
using System;
using System.Xml.Serialization;

namespace DigitalFenceProfileEditor.Model
{
    [Serializable]
    public class ManagedElement
    {
        [XmlAttribute("component-id")]
        public string ComponentID { set; get; }
        
        private Profile profile;
		[XmlElement("Profile")]
        public Profile Profile
        {
            get { return profile; }
            set {profile = value; DigitalFencePluginModel.IsProfileChanged = true;}
        }

        public ManagedElement()
        {
            this.Profile = new Profile();
            // The same GUID string as DigitalFencePluginModel's PluginGuid.
            ComponentID = "e8c6bb4d-eda0-4859-bc7a-197cf252cf88";
        }

    }
}
