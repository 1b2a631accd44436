/*
 * Shared helpers: indenting summary lines, checking dotted IPv4 text, turning a GDI icon into a
 * WPF image source, and round-tripping objects through XmlSerializer and an in-memory XmlDocument.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml;
using System.Net;
using ProfileEditorCommons;
using System.Windows.Media.Imaging;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Drawing;
using System.Runtime.InteropServices;

namespace DigitalFenceProfileEditor
{
    public class Utils
    {
        // Used where you want to indent according to level
        internal static string Indent(string str, int level)
        {
            // Level 1 means no tab and each further level adds one; levels below 1 throw.
            if (level < 1)
                throw new ArgumentOutOfRangeException("level must be non-negative value");
            // Strips any trailing run of newline characters, so each result ends in exactly one
            // "\n"; for example Indent("a\r\n", 2) gives "\ta\n".
            str = str.TrimEnd(Environment.NewLine.ToCharArray());
            return "".PadLeft(level - 1, '\t') + str + "\n";

        }

        //Checks whether is a valid IPv4 address
        internal static bool IsValidIPv4(string str)
        {
            if (str.IsNullOrEmptyOrWhiteSpace())
                return false;
            string[] ipValues = str.Split(new char[] { '.' });
            // Requiring four dot-separated parts rejects short forms that IPAddress.Parse would
            // accept, such as "10.1".
            if (ipValues.Length != 4)
                return false;
            IPAddress ipAddress;
            try
            {
                ipAddress = IPAddress.Parse(str);
                switch (ipAddress.AddressFamily)
                {
                    case System.Net.Sockets.AddressFamily.InterNetwork:
                        return true;
                    case System.Net.Sockets.AddressFamily.InterNetworkV6:
                        return false;
                    default:
                        return false;
                }
            }
            catch
            {
                return false;
            }

        }

        [DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        public static ImageSource IconToBitmap(Icon icon)
        {
            Bitmap bitmap = icon.ToBitmap();
            // GetHbitmap creates a GDI handle; the image source copies its pixels, so the handle
            // and the Bitmap are released right after.
            IntPtr hBitmap = bitmap.GetHbitmap();

            // Int32Rect.Empty takes the whole bitmap rather than a cropped region.
            ImageSource wpfBitmap = Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            DeleteObject(hBitmap);
            bitmap.Dispose();

            return wpfBitmap;
   
        }

        /// <summary>
        /// Reports UTF-8 so the XML declaration that XmlWriter writes names utf-8 instead of the
        /// utf-16 a plain StringWriter reports.
        /// </summary>
        class UTF8StringWriter : System.IO.StringWriter
        {
            public override Encoding Encoding
            {
                get
                {
                    return Encoding.UTF8;
                }
            }
        }
        // xmlDoc from type T
        internal static XmlDocument Serialize<T>(T objectToSerialize) where T : class
        {
            System.Xml.Serialization.XmlSerializer xmlSerializer = new System.Xml.Serialization.XmlSerializer(typeof(T));
            XmlDocument result = new XmlDocument();
            System.IO.StringWriter stringWriter = new UTF8StringWriter();
            XmlWriter xmlWriter = XmlWriter.Create(stringWriter);
            xmlSerializer.Serialize(xmlWriter, objectToSerialize);
            // The serialized text is parsed again so the caller gets a document object rather than
            // a string.
            result.LoadXml(stringWriter.ToString());
            
            return result;

        }
        // objectFromXmlDoc to type T
        internal static T Deserialize<T>(XmlDocument xmlDoc) where T : class
        {
            object result;
            System.Xml.Serialization.XmlSerializer xmlSerializer = new System.Xml.Serialization.XmlSerializer(typeof(T));
            // Deserializing works from the document's InnerXml, so any document shaped like T's
            // serialized form can be read back.
            using (XmlReader reader = XmlReader.Create(new System.IO.StringReader(xmlDoc.InnerXml)))
            {
                result = xmlSerializer.Deserialize(reader);
            }
            
             return (T)result;

        }
    }
}
