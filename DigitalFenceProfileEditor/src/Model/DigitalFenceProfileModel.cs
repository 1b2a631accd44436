/*
 * Root of the serialized profile tree, written as an XML element named Management with a fixed
 * namespace; it holds one Management child that the constructor creates.
 */
using System;
using System.Xml.Serialization;

namespace DigitalFenceProfileEditor.Model
{
    [XmlRoot(Namespace = "www.Intel.com", ElementName = "Management", DataType = "string",
        IsNullable = true)]
    [Serializable]
    public class DigitalFenceProfileModel
    {
        public Management Management { set; get; }

        public DigitalFenceProfileModel()
        {
            this.Management = new Management();
             
        }
    }
}
