/*
 * Holds the list of library paths for the custom action, serialized as a LibrariesPath element
 * with Path children. Only the first entry is read by the summary and by the check for invalid
 * path characters.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace DigitalFenceProfileEditor.Model
{
    [Serializable]
    public class CustomAction
    {
        [XmlArray(ElementName = "LibrariesPath")]
        [XmlArrayItem(ElementName = "Path")]
        public ObservableCollection<String> LibrariesPath { get; set; }
        public CustomAction()
        {
            LibrariesPath = new ObservableCollection<string>();
        }

        /// <summary>
        /// Shows the NA resource when the list is empty or its first entry is null or empty;
        /// otherwise it shows the first path at indent depth 1.
        /// </summary>
        internal string GetSummary()
        {
            return Utils.Indent(
                string.Format(Properties.Resources.LibrariesPath, 
                (LibrariesPath.Count < 1 || string.IsNullOrEmpty(LibrariesPath[0]))? Properties.Resources.NA : LibrariesPath[0]), 
                1);
        }
        /// <summary>
        /// An empty list is valid. Only LibrariesPath[0] is scanned, and the message names the
        /// first character from Path.GetInvalidPathChars that it contains.
        /// </summary>
        public bool IsValidCustomAction(out String msg)
        {
            msg = "";
            var invalidPathChars = Path.GetInvalidPathChars();
            if (LibrariesPath != null && LibrariesPath.Count > 0)
            {
                var pathChars = LibrariesPath[0];
                foreach (var c in invalidPathChars)
                {
                    if (pathChars.Contains(c))
                    {
                        msg = string.Format(Properties.Resources.InvalidCharInPath, c);
                        return false;
                    }
                }
            }

            return true;
        }
    }
}
