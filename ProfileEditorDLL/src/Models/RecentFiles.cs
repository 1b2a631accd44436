/*
 * Keeps, per solution GUID, a most-recent-first list of profile file paths in one process-wide
 * instance that is saved and loaded with DataContractSerializer. GetAndUpdateRecentFiles,
 * Serialize and Deserialize each first drop entries whose files no longer exist on disk.
 * Deserialize replaces the shared instance with the loaded one. AddFile moves a path to the front
 * and caps each list at five entries, and RecentFile compares by path alone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Runtime.Serialization;

namespace ProfileEditorDLL.Models
{
  [DataContract]
  class RecentFiles
  {
    private RecentFiles() 
    { 
      RecentFilesList = new List<SolutionRecentFiles>();
    }

    private static RecentFiles _instance;
    internal static RecentFiles Instance 
    {
      get
      {
        if(_instance == null)
          _instance = new RecentFiles();
        return _instance;
      }
    }

    internal List<SolutionRecentFiles> GetAndUpdateRecentFiles()
    {
      RemoveInvalidFiles();
      return RecentFilesList;
    }

    [DataMember]
    internal List<SolutionRecentFiles> RecentFilesList { get; set; }

    internal static MemoryStream Serialize()
    {
      RemoveInvalidFiles();
      // Count checks solution entries, not files, so a solution whose files were all removed still
      // keeps this from returning null; the caller treats null as a reason to delete the saved
      // file.
      if(Instance.RecentFilesList.Count == 0)
        return null;
      MemoryStream stream = new MemoryStream();
      DataContractSerializer serializer = new DataContractSerializer(typeof(RecentFiles));
      serializer.WriteObject(stream, _instance);
      // The stream is left positioned at its end; the caller's MemoryStream.WriteTo copies the
      // whole buffer regardless of position.
      return stream;
    }

    internal static void Deserialize(Stream stream)
    {
      DataContractSerializer serializer = new DataContractSerializer(typeof(RecentFiles));
      _instance = (RecentFiles)serializer.ReadObject(stream);
      RemoveInvalidFiles();
    }

    private static void RemoveInvalidFiles()
    {
      Instance.RecentFilesList.ForEach(s => s.RecentFiles.RemoveAll(f => !File.Exists(f.FilePath)));
    }
  }

  [DataContract]
  class SolutionRecentFiles
  {
    internal SolutionRecentFiles(Guid solution)
    {
      Solution = solution;
      RecentFiles = new List<RecentFile>();
    }

    internal void AddFile(string file)
    {
      // An existing path keeps its entry but moves to the front with a fresh timestamp, so the
      // list length is unchanged and no trim is needed.
      if (RecentFiles.Exists(x=> x.FilePath == file))
      {
        RecentFile listed = RecentFiles.First(x => x.FilePath == file);
        RecentFiles.Remove(listed);
        listed.LastSaved = DateTime.Now;
        RecentFiles.Insert(0, listed);
      }
      else
      {
        RecentFiles.Insert(0, new RecentFile() { FilePath = file, LastSaved = DateTime.Now });
        if (RecentFiles.Count > NumberOfFilePerSolution)
        {
          // Example: with five entries, inserting a sixth makes Count 6, and RemoveRange(5, 1)
          // drops the last and oldest entry.
          RecentFiles.RemoveRange(NumberOfFilePerSolution, RecentFiles.Count - NumberOfFilePerSolution);
        }
      }
    }

   

    private static int NumberOfFilePerSolution = 5;
    [DataMember]
    internal Guid Solution { get; set; }
    [DataMember]
    internal List<RecentFile> RecentFiles { get; set; }
  }

  [DataContract]
  class RecentFile
  {
    [DataMember]
    internal string FilePath ;
    [DataMember]
    internal DateTime LastSaved;

    public override bool Equals(object obj)
    {
      // Equality and hash use only FilePath, so two entries for the same path with different
      // LastSaved values count as equal.
      return FilePath == (obj as RecentFile).FilePath;
    }
    public override int GetHashCode()
    {
      return FilePath.GetHashCode();
    }
  }
}
