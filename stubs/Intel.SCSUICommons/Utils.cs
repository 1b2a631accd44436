// Stand-in for the maker's UI library (Intel.SCSUICommons): help file extraction.
using System.IO;
using System.Reflection;

namespace Intel.SCSUICommons
{
    public static class Utils
    {
        private const string HelpResourceMarker = ".Help.";

        /// <summary>
        /// Writes the help files embedded in the assembly (resources named ...Help.&lt;file&gt;)
        /// into the folder, creating it.
        /// </summary>
        public static void ExtractHelpFiles(string folder, Assembly assembly)
        {
            Directory.CreateDirectory(folder);
            foreach (var name in assembly.GetManifestResourceNames())
            {
                var index = name.IndexOf(HelpResourceMarker);
                if (index < 0)
                    continue;
                using (var resource = assembly.GetManifestResourceStream(name))
                using (var file = File.Create(Path.Combine(folder, name.Substring(index + HelpResourceMarker.Length))))
                {
                    resource.CopyTo(file);
                }
            }
        }
    }
}
