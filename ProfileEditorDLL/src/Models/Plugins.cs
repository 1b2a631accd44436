/*
 * Keeps a static list of profile editor plugins, one per subfolder of a Plugins folder next to the
 * entry executable. Each folder must hold exactly one file matching *ProfileEditor.dll. That file
 * gets its own AppDomain, goes through safeCode's validation, and the first type assignable to
 * IPluginEditor_1_0 is instantiated. Most load failures become entries with Valid false instead of
 * exceptions. LoadPlugins keeps the higher version when two equal plugins are found. AddPlugin
 * copies a plugin's folder in, drops equal entries, and reloads it in a fresh domain. Every load
 * sets AssemblyLoader.FolderPath and hooks Resolve only for its own duration.
 */
using Intel.SBA.Security.Authenticode;
using ProfileEditorCommons;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;

namespace ProfileEditorDLL.Models
{
    internal static class Plugins
    {
        internal const string plugins = "Plugins";
        private static readonly string _pluginsFolder;
        /// <summary>
        /// Matches names ending in that suffix, such as "FooProfileEditor.dll", and the bare
        /// "ProfileEditor.dll".
        /// </summary>
        private const string _pluginsSearchPattern = "*ProfileEditor.dll";
        /// <summary>
        /// Holds both valid and invalid entries; invalid ones carry no Editor, which is why lookups
        /// test Valid before touching Editor.
        /// </summary>
        internal static List<PluginEditor> PluginsList = new List<PluginEditor>();
        private static SafeCode safeCode = new SafeCode();

        static Plugins()
        {
            _pluginsFolder = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), plugins);
        }

        /// <summary>
        /// Load plugins available.
        /// </summary>
        internal static void LoadPlugins()
        {
            // With no Plugins folder the list is left unchanged.
            if (!Directory.Exists(_pluginsFolder))
            {
                return;
            }

            // Each subdirectory is one candidate; files lying directly in the Plugins folder are
            // not considered.
            List<string> availablePlugins = Directory.GetDirectories(_pluginsFolder).ToList();

            foreach (string availablePlugin in availablePlugins)
            {
                try
                {
                    // LoadPlugin throws when a folder has zero or several candidate DLLs, and the
                    // catch below records that as an invalid entry.
                    PluginEditor loadedPlugin = LoadPlugin(availablePlugin);
                    if (PluginsList.Exists(p => p.Valid && p.Equals(loadedPlugin)))
                    {
                        PluginEditor pluginToRemove = PluginsList.First(p => p.Valid && p.Equals(loadedPlugin));

                        // A strictly greater version is required: with equal versions, for example
                        // 2 and 2, the entry already listed stays and the new folder is deleted.
                        if (loadedPlugin.Editor.GetVersion() > pluginToRemove.Editor.GetVersion())
                        {
                            // Removes every equal entry and deletes its folder, then execution
                            // falls through to list the newer one.
                            RemovePlugins(pluginToRemove.DllPath);
                        }
                        else
                        {
                            // The new entry is not listed, so it is released here: an equal
                            // plugin is listed and RemovePlugins would remove that one too.
                            loadedPlugin.Deinit();
                            Directory.Delete(Path.GetDirectoryName(loadedPlugin.DllPath), true); // remove folder
                            AppDomain.Unload(loadedPlugin.Domain);
                            continue;
                        }
                        
                    }

                    PluginsList.Add(loadedPlugin);
                }
                catch (Exception exc)
                {
                    // DllPath holds the folder path here, which RemovePlugins handles by deleting
                    // it as a directory.
                    PluginsList.Add(new PluginEditor() { DllPath = availablePlugin, Valid = false, ValidationErrorMessage = exc.Message });
                }
            }
        }

        /// <summary>
        /// Removes plugin and resources associated.
        /// </summary>
        /// <param name="pluginPath">Plugin file path.</param>
        public static void RemovePlugins(string pluginPath)
        {
            // Exact string match; an unknown path does nothing.
            PluginEditor pluginToRemove = PluginsList.FirstOrDefault(y => y.DllPath == pluginPath);

            if (pluginToRemove == null)
            {
                return;
            }

            RemovePlugins(pluginToRemove);
        }

        /// <summary>
        /// Removes plugin and resources associated.
        /// </summary>
        /// <param name="plugin">Plugin to remove.</param>
        /// <param name="deleteplugin">Whether the plugin files are deleted.</param>
        public static void RemovePlugins(PluginEditor plugin, bool deleteplugin = true)
        {
            // ToList snapshots the matches, and the list itself is only cleaned afterwards by
            // RemoveAll. Every entry equal to the plugin is handled, not just the instance passed
            // in.
            PluginsList.Where(p => p.Equals(plugin)).ToList().ForEach(p =>
            {
                p.Deinit();

                if (deleteplugin)
                {
                    // DllPath is either a folder, for entries recorded by LoadPlugins' catch, or a
                    // DLL file, whose containing folder is deleted.
                    if (Directory.Exists(p.DllPath))
                    {
                        Directory.Delete(p.DllPath, true);
                    }
                    else if (File.Exists(p.DllPath))
                    {
                        Directory.Delete(Path.GetDirectoryName(p.DllPath), true);
                    }
                }

                try
                {
                    // An entry without a domain makes AppDomain.Unload throw
                    // ArgumentNullException.
                    AppDomain.Unload(p.Domain);
                }
                catch
                {
                    // The failure is swallowed unless both entries are valid and share the same
                    // Solution, so invalid entries never stop the removal.
                    if (plugin.Valid && p.Valid && plugin.Editor.Solution.Equals(p.Editor.Solution))
                    {
                        throw;
                    }
                }
            });
            // Runs after the loop, so entries are only dropped once all were released.
            PluginsList.RemoveAll(y => y.Equals(plugin));
        }

        /// <summary>
        /// Gets a list of candidates from an specific path.
        /// </summary>
        /// <param name="path">Folder relative path.</param>
        /// <returns>The available candidates from folder.</returns>
        private static List<string> GetCandidatesFromSpecificFolder(string path)
        {
            // Only the top level of the folder is searched, the default for Directory.GetFiles.
            return Directory.GetFiles(path, _pluginsSearchPattern).ToList();
        }

        /// <summary>
        /// Gets a plugin based in its unique id.
        /// </summary>
        /// <param name="pluginGuid">Plugin's guid</param>
        /// <returns>A plugin based in its guid.</returns>
        internal static IPluginEditor_1_0 GetPlugin(Guid pluginGuid)
        {
            // Returns the first valid entry with that guid, or null when none matches.
            PluginEditor plugin = PluginsList.Where(x => x.Valid && x.Editor.Solution.PluginGuid == pluginGuid).FirstOrDefault();

            if (plugin == null)
            {
                return null;
            }

            return plugin.Editor;
        }

        /// <summary>
        /// Gets plugin in same folder, related to a unique id.
        /// </summary>
        /// <param name="plugin">Last loaded plugin</param>
        /// <returns>A plugin related to the plugin given.</returns>
        internal static List<PluginEditor> GetPlugins(PluginEditor plugin)
        {
            Guid pluginGuid = plugin.Editor.Solution.PluginGuid;
            // Only valid entries equal to the given plugin are returned.
            return PluginsList.Where(x => x.Valid && plugin.Equals(x)).ToList();
        }

        /// <summary>
        /// Loads plugin form specific path.
        /// </summary>
        /// <param name="path">Folder path.</param>
        /// <returns>Loaded plugin</returns>
        internal static PluginEditor LoadPlugin(string path)
        {
            // These checks run before the domain is created, so their exceptions leave nothing to
            // unload.
            List<string> dllList = GetCandidatesFromSpecificFolder(path);

            if (dllList.Count() == 0)
            {
                throw new Exception(Properties.Resources.NoCandidate);
            }

            if (dllList.Count() > 1)
            {
                throw new Exception(Properties.Resources.MoreThanOneDLLFound);
            }

            string newDomainName = path;
            AppDomainSetup setup = new AppDomainSetup()
            {
                ApplicationName = path,
                LoaderOptimization = LoaderOptimization.SingleDomain,
                ShadowCopyFiles = "true"
            };
            // The domain is named after the folder, with shadow copying turned on.
            AppDomain newDomain = AppDomain.CreateDomain(newDomainName, null, setup);
            string pluginPath = dllList[0];

            try
            {
                // The signature check runs before any plugin type is instantiated.
                CheckFileSignedWithIntelCert(pluginPath, newDomain);  // check intel certification

                PluginEditor pluginEditor = new PluginEditor()
                {
                    Editor = CreatePluginInstance(GetPluginEditor(pluginPath, newDomain)),
                    DllPath = pluginPath,
                    Domain = newDomain,
                    Valid = true
                };

                // An exception from Init is caught below, like any other, and the domain is
                // unloaded.
                pluginEditor.Init();

                return pluginEditor;
            }
            catch (System.Security.SecurityException)
            {
                // A SecurityException is reported with the fixed signature error message instead
                // of the exception text.
                AppDomain.Unload(newDomain);

                return new PluginEditor()
                {
                    DllPath = pluginPath,
                    Valid = false,
                    ValidationErrorMessage = Properties.Resources.LoadPluginSignatureError
                };
            }
            catch (Exception expc)
            {
                AppDomain.Unload(newDomain);

                return new PluginEditor()
                {
                    DllPath = pluginPath,
                    Valid = false,
                    ValidationErrorMessage = expc.InnerException != null ? expc.InnerException.Message : expc.Message
                };
            }
        }

        /// <summary>
        /// Copy folder and subfolders.
        /// </summary>
        /// <param name="source">Source folder.</param>
        /// <param name="destination">Destination folder.</param>
        private static void RecursiveCopy(string source, string destination)
        {
            // Existing files in the destination are overwritten rather than causing an error.
            if (!Directory.Exists(destination))
            {
                Directory.CreateDirectory(destination);
            }

            foreach (var file in new DirectoryInfo(source).GetFiles())
            {
                file.CopyTo(Path.Combine(destination, file.Name), true);
            }

            foreach (var dir in new DirectoryInfo(source).GetDirectories())
            {
                RecursiveCopy(dir.FullName, Path.Combine(destination, dir.Name));
            }
        }
        
        /// <summary>
        /// Copies folder and subfolders.
        /// </summary>
        /// <param name="source">Source folder.</param>
        /// <param name="destination">Destination folder.</param>
        private static void CopyFolder(string source, string destination)
        {
            if (!Directory.Exists(source))
            {
                throw new FileNotFoundException();
            }

            // Exact string comparison, so two spellings of one folder would still be copied.
            if (source == destination)
            {
                return;
            }

            RecursiveCopy(source, destination);
        }

        /// <summary>
        /// Removes and Add plugin to plugin collection.
        /// </summary>
        /// <param name="plugin">Plugin to add.</param>
        internal static void AddPlugin(PluginEditor plugin)
        {
            if (!plugin.Valid)
            {
                throw new Exception(Properties.Resources.InvalidPlugin);
            }

            // The destination is the Plugins folder plus the name of the DLL's parent folder, so
            // "Downloads\Foo\FooProfileEditor.dll" goes to "Plugins\Foo\FooProfileEditor.dll".
            string pluginDestinationPath = Path.Combine(_pluginsFolder, new FileInfo(plugin.DllPath).Directory.Name);
            string pluginSourcePath = Path.GetDirectoryName(plugin.DllPath);

            // DllPath now points into the Plugins folder; removal below matches by Equals, not by
            // path.
            plugin.DllPath = Path.Combine(pluginDestinationPath, Path.GetFileName(plugin.DllPath));

            // Remove current version of plugin.
            RemovePlugins(plugin, pluginDestinationPath != pluginSourcePath);

            // Put latest version of plugin.
            CopyFolder(pluginSourcePath, pluginDestinationPath);

            // Update Plugin
            ReloadPlugin(plugin);

            // Init runs on the editor created by ReloadPlugin, not the one built before the copy.
            plugin.Init();

            // Add updated plugin.
            PluginsList.Add(plugin);
        }

        /// <summary>
        /// Reloads plugin to avoid refferences in other AppDomain.
        /// </summary>
        /// <param name="plugin">Plugin to reload</param>
        private static void ReloadPlugin(PluginEditor plugin)
        {
            // Release resources
            AppDomain.Unload(plugin.Domain);

            // Unlike LoadPlugin, the new domain is named after the DLL path instead of the folder.
            string newDomainName = plugin.DllPath;
            AppDomainSetup setup = new AppDomainSetup()
            {
                ApplicationName = plugin.DllPath,
                LoaderOptimization = LoaderOptimization.SingleDomain,
                ShadowCopyFiles = "true"
            };
            plugin.Domain = AppDomain.CreateDomain(newDomainName, null, setup);
            plugin.Editor = CreatePluginInstance(GetPluginEditor(plugin.DllPath, plugin.Domain));
        }

        private static Type GetPluginEditor(string pathToDll, AppDomain domain)
        {
            Type loaderType = typeof(AssemblyLoader);

            // The loader object lives in the target domain, so GetAssembly executes there and its
            // result is marshaled back.
            AssemblyLoader loader = (AssemblyLoader)domain.CreateInstanceAndUnwrap(
                loaderType.Assembly.FullName,
                loaderType.FullName
            );

            // Hooked here so that references needed when the returned assembly and its types reach
            // this domain are looked up in the plugin's own folder.
            AppDomain.CurrentDomain.AssemblyResolve += AssemblyLoader.Resolve;

            AssemblyLoader.FolderPath = Path.GetDirectoryName(pathToDll);

            Type editorType = null;
            try
            {
                Assembly assembly = loader.GetAssembly(pathToDll);
                Type[] types = assembly.GetTypes();

                // Takes the first matching type in the order GetTypes returns them; null when none
                // matches.
                editorType = types.Where(x => typeof(IPluginEditor_1_0).IsAssignableFrom(x.UnderlyingSystemType)).FirstOrDefault();
            }
            catch (System.Reflection.ReflectionTypeLoadException exc)
            {
                // Types that failed to load appear as null entries, hence the null test below.
                Type[] types = exc.Types;

                editorType = types.Where(x => x != null && typeof(IPluginEditor_1_0).IsAssignableFrom(x.UnderlyingSystemType)).FirstOrDefault();

                // The load error is passed on when an editor type did load; when none did,
                // execution continues to the NotIProfileEditor error.
                if (editorType != null)
                    throw exc;
            }
            finally
            {
                // Unhooked on failure too, so a failed plugin leaves no handler behind.
                AppDomain.CurrentDomain.AssemblyResolve -= AssemblyLoader.Resolve;
            }

            if (editorType == null)
            {
                throw new Exception(Properties.Resources.NotIProfileEditor);
            }
            return editorType;
        }

        private static void CheckFileSignedWithIntelCert(string path, AppDomain domain)
        {
            Type loaderType = typeof(AssemblyLoader);

            AssemblyLoader loader = (AssemblyLoader)domain.CreateInstanceAndUnwrap(
                loaderType.Assembly.FullName,
                loaderType.FullName
            );

            AppDomain.CurrentDomain.AssemblyResolve += AssemblyLoader.Resolve;

            AssemblyLoader.FolderPath = Path.GetDirectoryName(path);

            Assembly assembly;
            try
            {
                // A reflection-only load lets the assembly be inspected without running its code.
                assembly = loader.GetReflectionOnlyAssembly(path);
            }
            finally
            {
                AppDomain.CurrentDomain.AssemblyResolve -= AssemblyLoader.Resolve;
            }


            // BaseDirectory ends with a separator, so GetDirectoryName yields the base folder
            // itself, for example "C:\App\" becomes "C:\App". Any exception thrown here reaches
            // LoadPlugin's catch blocks.
            safeCode.ValidateReferencedAssembliesSignature(assembly, Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory), 0, path, false);
        }

        private static IPluginEditor_1_0 CreatePluginInstance(Type pluginType)
        {
            // Needs a public parameterless constructor; Activator.CreateInstance(Type) creates the
            // instance in the calling domain.
            return (IPluginEditor_1_0)Activator.CreateInstance(pluginType);
        }
    }
}
