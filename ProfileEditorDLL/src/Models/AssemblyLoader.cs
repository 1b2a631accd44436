/*
 * Loads assembly files by reading their bytes and passing them to Assembly.Load or
 * Assembly.ReflectionOnlyLoad, so the runtime does not bind them to their file paths. Because the
 * class derives from MarshalByRefObject, an instance created in another AppDomain runs its loads
 * in that domain. Its static Resolve handler looks for missing references in the folder held in
 * FolderPath.
 */
using System;
using System.IO;
using System.Reflection;

namespace ProfileEditorDLL.Models
{
    internal class AssemblyLoader : MarshalByRefObject
    {
        /// <summary>
        /// Shared by every handler call; null or empty makes Resolve fall back to the Plugins
        /// folder next to the entry assembly.
        /// </summary>
        internal static string FolderPath = null;
        internal Assembly GetAssembly(string path)
        {
            byte[] rawAssembly;
            using (FileStream fstream = File.OpenRead(path))
            {
                rawAssembly = new byte[fstream.Length];
                fstream.Read(rawAssembly, 0, (int)fstream.Length);
            }
            return Assembly.Load(rawAssembly);
        }

        internal Assembly GetReflectionOnlyAssembly(string path)
        {
            byte[] rawAssembly;
            using (FileStream fstream = File.OpenRead(path))
            {
                rawAssembly = new byte[fstream.Length];
                fstream.Read(rawAssembly, 0, (int)fstream.Length);
            }
            return Assembly.ReflectionOnlyLoad(rawAssembly);
        }

        internal static Assembly Resolve(object sender, ResolveEventArgs args)
        {
            string folderPath = string.IsNullOrEmpty(FolderPath) ? Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "Plugins") : FolderPath;
            string assemblyName = args.Name.Split(',')[0] + ".dll";
            string assemblyPath = Path.Combine(folderPath, assemblyName);  

            if (File.Exists(assemblyPath))
            {
                byte[] rawAssembly;
                using (FileStream fstream = File.OpenRead(assemblyPath))
                {
                    rawAssembly = new byte[fstream.Length];
                    fstream.Read(rawAssembly, 0, (int)fstream.Length);
                }
                return Assembly.Load(rawAssembly);
            }
            else if ((Assembly.GetExecutingAssembly().FullName == args.Name))
            {
                return Assembly.GetExecutingAssembly();
            }

            // Null tells the runtime this handler could not supply the assembly.
            return null;
        }
    }
}
