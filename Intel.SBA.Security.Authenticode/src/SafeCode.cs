using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Security;

namespace Intel.SBA.Security.Authenticode
{
    /// <summary>
    /// Checks that an assembly and the assemblies it references are signed with the publisher's
    /// code signing certificates.
    /// </summary>
    public class SafeCode
    {
        // Files already checked during one validation, so each file is checked once.
        private readonly HashSet<string> _checkedFiles = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Validates the signature of an assembly (loaded reflection-only) and of every referenced
        /// assembly found beside it or in the shell folder. Referenced assemblies found nowhere
        /// there are framework assemblies and are skipped.
        /// </summary>
        /// <param name="assembly">assembly to check</param>
        /// <param name="shellDir">folder of the hosting program</param>
        /// <param name="depth">depth of the reference being checked, 0 for the assembly itself</param>
        /// <param name="path">file of the assembly, used when it was loaded from bytes</param>
        /// <param name="referencesOnly">true to check only the referenced assemblies</param>
        /// <exception cref="SecurityException">a file is unsigned, wrongly signed or unreadable</exception>
        public void ValidateReferencedAssembliesSignature(Assembly assembly, string shellDir, int depth, string path, bool referencesOnly)
        {
            if (depth == 0)
                _checkedFiles.Clear();

            var file = string.IsNullOrEmpty(assembly.Location) ? path : assembly.Location;
            _checkedFiles.Add(Path.GetFullPath(file));
            if (!referencesOnly)
                ValidateFileSignature(file);

            var folder = Path.GetDirectoryName(Path.GetFullPath(file));
            foreach (var reference in assembly.GetReferencedAssemblies())
            {
                var referenceFile = FindAssemblyFile(reference.Name, folder, shellDir);
                if (referenceFile == null || !_checkedFiles.Add(referenceFile))
                    continue;

                Assembly referencedAssembly;
                try
                {
                    referencedAssembly = Assembly.ReflectionOnlyLoadFrom(referenceFile);
                }
                catch (Exception e)
                {
                    throw new SecurityException("Cannot read " + referenceFile + ": " + e.Message);
                }
                ValidateReferencedAssembliesSignature(referencedAssembly, shellDir, depth + 1, referenceFile, false);
            }
        }

        private static void ValidateFileSignature(string file)
        {
            bool signed;
            try
            {
                signed = Authenticode.VerifyFileSignatureRootHash(file, Authenticode.IntelSigningThumbs);
            }
            catch (Exception e)
            {
                throw new SecurityException("Cannot verify the signature of " + file + ": " + e.Message);
            }
            if (!signed)
                throw new SecurityException(file + " is not signed by the publisher");
        }

        private static string FindAssemblyFile(string name, params string[] folders)
        {
            foreach (var folder in folders)
            {
                if (string.IsNullOrEmpty(folder))
                    continue;
                foreach (var extension in new[] { ".dll", ".exe" })
                {
                    var candidate = Path.GetFullPath(Path.Combine(folder, name + extension));
                    if (File.Exists(candidate))
                        return candidate;
                }
            }
            return null;
        }
    }
}
