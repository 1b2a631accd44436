/*
 * Tests for the profile editor's core classes: the recent-files list and its persistence, reading
 * a profile's component ID, finding and loading a plug-in DLL from a folder, and running a call
 * with a timeout. Recent files are kept in a static singleton, which each test clears before use.
 * Files and folders are created under a new temp folder, so tests do not see each other's files.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using ProfileEditorDLL;
using ProfileEditorDLL.Models;
using Xunit;
using EditorResources = ProfileEditorDLL.Properties.Resources;

namespace DigitalFence.Tests
{
    /// <summary>
    /// The profile editor's logic that loads without WPF.
    /// </summary>
    public class ProfileEditorTests
    {
        /// <summary>
        /// The same component ID the documents below carry, in both plain and quoted form.
        /// </summary>
        private static readonly Guid Solution = new Guid("e8c6bb4d-eda0-4859-bc7a-197cf252cf88");

        private static string NewFolder()
        {
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
        }

        private static string NewFile(string folder, string name)
        {
            string path = Path.Combine(folder, name);
            // The content is a minimal document. The recent-files code only needs the file to
            // exist.
            File.WriteAllText(path, "<Management />");
            return path;
        }

        [Fact]
        public void RecentFiles_KeepsTheFiveLatestExistingFilesAndSavesThem()
        {
            string folder = NewFolder();
            RecentFiles.Instance.RecentFilesList.Clear();
            // Serialize returns null rather than an empty stream when no solution has recent
            // files.
            Assert.Null(RecentFiles.Serialize());

            var recent = new SolutionRecentFiles(Solution);
            RecentFiles.Instance.RecentFilesList.Add(recent);
            string[] files = Enumerable.Range(1, 6).Select(i => NewFile(folder, i + ".xml")).ToArray();
            foreach (string file in files.Take(5))
            {
                recent.AddFile(file);
            }
            // Re-adding a file already in the list moves it to the front without growing the list,
            // which stays at 5.
            recent.AddFile(files[0]);
            Assert.Equal(files[0], recent.RecentFiles[0].FilePath);
            Assert.Equal(5, recent.RecentFiles.Count);

            recent.AddFile(files[5]);
            // With the list full, the new file goes first and the oldest one, files[1], drops out.
            Assert.Equal(new[] { files[5], files[0], files[4], files[3], files[2] }, recent.RecentFiles.Select(f => f.FilePath));

            File.Delete(files[4]);
            MemoryStream stream = RecentFiles.Serialize();
            RecentFiles.Instance.RecentFilesList.Clear();
            stream.Position = 0;
            RecentFiles.Deserialize(stream);

            // GetAndUpdateRecentFiles drops files that no longer exist, so the deleted files[4] is
            // gone after loading and four paths remain.
            SolutionRecentFiles loaded = Assert.Single(RecentFiles.Instance.GetAndUpdateRecentFiles());
            Assert.Equal(Solution, loaded.Solution);
            Assert.Equal(new[] { files[5], files[0], files[3], files[2] }, loaded.RecentFiles.Select(f => f.FilePath));
        }

        [Fact]
        public void Profile_ReadsTheComponentIdAndRefusesADocumentWithoutManagedElement()
        {
            var document = new XmlDocument();
            document.LoadXml("<Management><ManagedElement component-id='e8c6bb4d-eda0-4859-bc7a-197cf252cf88' /></Management>");
            Assert.Equal(Solution, new Profile(document).Solution);

            document.LoadXml("<Management><ManagedElement component-id='\"e8c6bb4d-eda0-4859-bc7a-197cf252cf88\"' /></Management>");
            // A component ID wrapped in double quotes inside the attribute still parses to the
            // same Guid.
            Assert.Equal(Solution, new Profile(document).Solution);

            document.LoadXml("<Management><Profile /></Management>");
            // A document without ManagedElement throws from the constructor.
            Assert.ThrowsAny<Exception>(() => new Profile(document));
        }

        [Fact]
        public void LoadPlugin_RefusesFoldersWithoutOneCandidateAndUnsignedPlugins()
        {
            string folder = NewFolder();
            // An empty folder is refused with the NoCandidate message, checked by its text.
            Assert.Equal(EditorResources.NoCandidate, Assert.ThrowsAny<Exception>(() => Plugins.LoadPlugin(folder)).Message);

            string plugin = Path.Combine(folder, "DigitalFenceProfileEditor.dll");
            File.Copy(typeof(DigitalFenceProfileEditor.Utils).Assembly.Location, plugin);
            File.Copy(plugin, Path.Combine(folder, "OtherProfileEditor.dll"));
            // A second copy of the plug-in under another name makes two candidates, which is
            // refused.
            Assert.Equal(EditorResources.MoreThanOneDLLFound, Assert.ThrowsAny<Exception>(() => Plugins.LoadPlugin(folder)).Message);

            File.Delete(Path.Combine(folder, "OtherProfileEditor.dll"));
            PluginEditor loaded = Plugins.LoadPlugin(folder);
            Assert.False(loaded.Valid);
            Assert.Equal(plugin, loaded.DllPath);
            // With one candidate left, loading returns a PluginEditor instead of throwing. This
            // unsigned copy is marked invalid and carries the signature error message.
            Assert.Equal(EditorResources.LoadPluginSignatureError, loaded.ValidationErrorMessage);
        }

        [Fact]
        public void ThreadInvoker_TimesOutAndHandsOnTheCallsException()
        {
            // The 5000 ms sleep outlasts the timeout of 1, so the call gives up with a
            // TimeoutException carrying the PluginTimeout message.
            var timeout = Assert.Throws<TimeoutException>(() => new ThreadInvoker().RunWithTimeout(() => Thread.Sleep(5000), 1));
            Assert.Equal(EditorResources.PluginTimeout, timeout.Message);

            // An exception thrown inside the call reaches the caller with its type and message
            // unchanged.
            var error = Assert.Throws<InvalidOperationException>(() => new ThreadInvoker().RunWithTimeout(() => { throw new InvalidOperationException("plug-in failed"); }, 5));
            Assert.Equal("plug-in failed", error.Message);
        }
    }
}
