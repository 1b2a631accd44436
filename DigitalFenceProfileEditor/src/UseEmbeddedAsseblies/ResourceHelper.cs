/*
 * Loads dependent assemblies from embedded resources when normal loading fails, and writes an
 * embedded resource to a hidden file on disk. Extraction failures are reported as
 * ExtractResultException carrying an ExtractResult code.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UseEmbeddedAsseblies
{
    class ResourceHelper
    {
        /// <summary>
        /// OK is not used by any code here; failures carry one of the other four codes.
        /// </summary>
        internal enum ExtractResult
        {
            OK,
            ResourceNotFound,
            DiskFull,
            PathTooLong,
            CanNotWriteFile,
        }

        internal class ExtractResultException : Exception
        {
            private ExtractResult m_result;

            public ExtractResult Result
            {
                get { return m_result; }
            }

            public ExtractResultException(ExtractResult result)
            { m_result = result; }

            public ExtractResultException(ExtractResult result, Exception e)
                : base("", e)
            { m_result = result; }
        }

        /// <summary>
        /// Adds a handler to AppDomain.AssemblyResolve, so it must run before any type from an
        /// embedded assembly is first needed. Each call adds one more handler.
        /// </summary>
        internal static void UseEmbeddedAssemblies(string assemblyNamespace)
        {
            AppDomain.CurrentDomain.AssemblyResolve += (sender, args) =>
            {
                // Keeps the simple name before the first comma; for example, "Foo, Version=…,
                // Culture=neutral" becomes "Foo.dll". The resource looked up is then
                // "<namespace>.Resources.Foo.dll".
                String dllName = args.Name.Split(',')[0] + ".dll";

                using (Stream s =
                    Assembly.GetExecutingAssembly().GetManifestResourceStream(string.Format("{0}.Resources.{1}", assemblyNamespace, dllName)))
                {
                    if (s == null)
                    {
                        // Returning null lets the runtime continue as though this handler had not
                        // found the assembly.
                        return null;
                    }

                    // Reads the whole resource into memory and loads it from the byte array.
                    var block = new byte[s.Length];
                    s.Read(block, 0, (int)s.Length);
                    return Assembly.Load(block);
                }
            };
        }


        /// <summary>
        /// Extract embedded resource into file.
        /// </summary>
        /// <param name="resource">Full path to the resource (including namespace!)</param>
        /// <param name="fullPath">Full path to the target file.</param>
        internal static void ExtractResourceToFile(string resource, string fullPath)
        {
            // Failures map to codes: a missing resource gives ResourceNotFound, too little free
            // space gives DiskFull, an over-long path gives PathTooLong, and any other IOException
            // gives CanNotWriteFile.
            try
            {
                using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resource))
                {
                    if (stream == null)
                    {
                        throw (new ExtractResultException(ExtractResult.ResourceNotFound));
                    }

                    // Now we have the stream, let's make sure that we have enough space:
                    try
                    {
                        // The target drive is found by matching the path root, such as "C:\",
                        // against DriveInfo.Name.
                        string driveName = Path.GetPathRoot(fullPath);
                        DriveInfo targetDrive = DriveInfo.GetDrives().Where(d => d.Name == driveName).First();

                        if (targetDrive.AvailableFreeSpace < stream.Length)
                        {
                            throw new ExtractResultException(ExtractResult.DiskFull);
                        }
                    }
                    catch (ExtractResultException)
                    {
                        // Only the DiskFull result escapes this block. Any other failure during
                        // the space check, such as no drive matching a UNC root, is ignored and
                        // extraction goes on.
                        throw;
                    }
                    catch
                    {
                        // Bah.. exception has occured, how very sad. Let's just hope it will work out anyways.
                    }

                    // The whole resource is buffered before writing.
                    var content = new byte[stream.Length];
                    stream.Read(content, 0, (int)stream.Length);
                    // A hidden file left by an earlier extraction cannot be written over, so it is
                    // made normal first.
                    if (File.Exists(fullPath))
                    {
                        File.SetAttributes(fullPath, FileAttributes.Normal);
                    }
                    // WriteAllBytes creates the file or replaces its contents.
                    File.WriteAllBytes(fullPath, content);

                    // mark file as hidden
                    File.SetAttributes(fullPath, FileAttributes.Hidden);
                }
            }
            catch (PathTooLongException e)
            {
                // PathTooLongException derives from IOException, so this handler has to come
                // before the IOException one to be reached.
                throw new ExtractResultException(ExtractResult.PathTooLong, e);
            }
            catch (IOException e)
            {
                throw new ExtractResultException(ExtractResult.CanNotWriteFile, e);
            }
        }

    }
}
