using System;
using System.IO;
using System.Linq;
using System.Reflection;
namespace UseEmbeddedAsseblies
{
  internal class ResourceHelper
  {
    /// <summary>
    /// To use embedded assemblies, call this method.
    /// Let's say you have references to the following dll files: one.dll, two.dll
    /// Make sure to mark them as EMBEDDED RESOURCE not COPY TO OUTPUT.
    /// After that put them in the specified folder under assemblyNamespace
    /// Example: "UseEmbeddedAsseblies.Resources.one.dll", "UseEmbeddedAsseblies.Resources.two.dll"
    /// </summary>
    /// <param name="assemblyNamespace">Application's namespace</param>
    internal static void UseEmbeddedAssemblies(string assemblyNamespace)
    {
      AppDomain currentDomain = AppDomain.CurrentDomain;
      // The handler runs only for assemblies the runtime cannot find by itself. Returning null
      // lets that normal load failure go ahead.
      currentDomain.AssemblyResolve +=
        (sender, args) =>
        {
          // The requested name is a full display name such as "one, Version=..., Culture=...".
          // Only the part before the first comma is kept, so it maps to the resource
          // "<namespace>.Resources.one.dll".
          string dllName = args.Name.Split(',')[0] + ".dll";
          using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(string.Format("{0}.Resources.{1}", assemblyNamespace, dllName)))
          {
            if (stream == null)
            {
              return null;
            }

            byte[] dllBytes = new byte[stream.Length];
            stream.Read(dllBytes, 0, (int)stream.Length);
            return Assembly.Load(dllBytes);
          }
        };
    }

    /// <summary>
    /// Writes an embedded resource to a hidden file. Failures surface as ExtractResultException
    /// carrying an ExtractResult code.
    /// </summary>
    internal static void ExtractResourceToFile(string resource, string fullPath)
    {
      try
      {
        using (Stream resourceToSave = Assembly.GetExecutingAssembly().GetManifestResourceStream(resource))
        {
          if (resourceToSave == null)
          {
            throw new ExtractResultException(ExtractResult.ResourceNotFound);
          }
          DriveInfo info = null;
          try
          {
            string driveName = Path.GetPathRoot(fullPath);
            // The free-space check is best effort. If no drive matches the path root, the error is
            // swallowed below and the write still happens. Only the DiskFull result is rethrown.
            info = DriveInfo.GetDrives().Where(d => d.Name == driveName).First();
            if (info.AvailableFreeSpace < resourceToSave.Length)
            {
              throw new ExtractResultException(ExtractResult.DiskFull);
            }
          }
          catch (ExtractResultException)
          {
            throw;
          }
          catch { }

          byte[] contents = new byte[resourceToSave.Length];
          resourceToSave.Read(contents, 0, (int)resourceToSave.Length);
          // A hidden file left by an earlier extraction cannot be written over, so it is made
          // normal first.
          if (File.Exists(fullPath))
          {
            File.SetAttributes(fullPath, FileAttributes.Normal);
          }
          File.WriteAllBytes(fullPath, contents);
          File.SetAttributes(fullPath, FileAttributes.Hidden);
        }
      }
      catch (PathTooLongException e)
      {
        throw new ExtractResultException(ExtractResult.PathTooLong, e);
      }
      catch (IOException e)
      {
        // This comes after PathTooLongException, which derives from IOException, so a long path
        // keeps its own result code.
        throw new ExtractResultException(ExtractResult.CanNotWriteFile, e);
      }
    }

    internal enum ExtractResult
    {
      OK,
      ResourceNotFound,
      DiskFull,
      PathTooLong,
      CanNotWriteFile
    }

    internal class ExtractResultException : Exception
    {
      private ExtractResult m_result;
      public ExtractResult Result
      {
        get { return this.m_result; }
      }

      public ExtractResultException(ExtractResult result)
        : base() { m_result = result; }
      public ExtractResultException(ExtractResult result, Exception e)
        : base("", e) { m_result = result; }
    }
  }
}
