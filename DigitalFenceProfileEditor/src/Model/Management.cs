/*
 * Holds the ManagedElement and a version attribute. It can be rebuilt from an XmlDocument through
 * Utils.Deserialize, in which case the default constructor runs before the serialized values are
 * assigned.
 */
using System;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;

namespace DigitalFenceProfileEditor.Model
{
    [Serializable]
    public class Management
    {
        private ManagedElement managedElement;

        [XmlElement("ManagedElement")]
        public ManagedElement ManagedElement
        {
            get{ return managedElement;}
            set {managedElement = value; DigitalFencePluginModel.IsProfileChanged = true;}
        }

        private String pluginVersion;
        [XmlAttribute("version")]
        public String PluginVersion
        {
            get { return pluginVersion; }
            set { pluginVersion = value;}
        }

        public Management()
        {
            this.ManagedElement = new ManagedElement();
            // Defaults to the four-part version of the executing assembly; a deserialized version
            // attribute replaces it.
            PluginVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        /// <summary>
        /// Returns whatever Utils.Deserialize produces for the document as a Management.
        /// </summary>
        internal static Management Create(XmlDocument document)
        {
            return Utils.Deserialize<Management>(document);
        }
    }
}
