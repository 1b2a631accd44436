namespace DigitalFenceProfileEditor.ViewModel
{
    using System;
    using System.IO;
    using System.Reflection;
    using System.Security.Permissions;
    using System.Text.RegularExpressions;
    using System.Xml;
    using System.Xml.Schema;
    using DigitalFenceProfileEditor.Model;
    using DigitalFenceProfileEditor.Properties;
    using Intel.SCSUICommons;
    using ProfileEditorCommons;
    using UseEmbeddedAsseblies;

    /// <summary>
    /// Digital Fence Plugin.
    /// </summary>
    public class DigitalFencePlugin : IPluginEditor_1_0
    {
        /// <summary> plugin Model</summary>
        private DigitalFencePluginModel pluginModel;

        /// <summary> plugin editor view model</summary>
        private DigitalFencePluginEditorViewModel editorViewModel;

        /// <summary> plugin summary view model</summary>
        private DigitalFencePluginSummaryViewModel summaryViewModel;

        /// <summary> Plugin editor view</summary>
        private PluginView editorContent;

        /// <summary> Plugin summary view</summary>
        private PluginView summaryContent;

        /// <summary> Plugin Help URI</summary>
        private Uri helpUri;

        /// <summary> Help folder cache location</summary>
        private string helpCacheFolder;

        /// <summary>
        /// Initializes static members of the <see cref="DigitalFencePlugin" /> class.
        /// </summary>
        static DigitalFencePlugin()
        {
            // Runs once per type, before any instance is built, so the embedded assemblies are
            // resolvable before the constructor touches the model or UI types.
            ResourceHelper.UseEmbeddedAssemblies("DigitalFenceProfileEditor");
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DigitalFencePlugin"/> class.
        /// </summary>       
        public DigitalFencePlugin()
        {
            // The model is created here and shared: the summary view model gets it now, and every
            // editor view model built later wraps the same instance.
            pluginModel = new DigitalFencePluginModel();
            this.summaryViewModel = new DigitalFencePluginSummaryViewModel
            {
                Model = pluginModel
            };

            // All whitespace is stripped from the solution title to form the folder name, e.g.
            // "Digital Fence" becomes "DigitalFenceHelpCache" under the temp path.
            string folder = Regex.Replace(Solution.Title, @"\s+", string.Empty);
            this.helpCacheFolder = Path.Combine(Path.GetTempPath(), folder + "HelpCache");
            // Stays null until Init extracts the help files; GetHelp throws while it is null.
            this.helpUri = null;

            // Static flag shared by every model instance, so a new plugin starts with no pending
            // changes.
            DigitalFencePluginModel.IsProfileChanged = false;
        }

        #region IPluginEditor_1_0 Members

        /// <summary>
        /// Retrieves the plugin view for editing the profile.
        /// </summary>
        /// <returns>
        /// An object derived from the <see cref="PluginView" /> class. This plugin view is allows the profile editor application to embed the plug-in view.
        /// </returns>
        public PluginView GetProfileEditor()
        {
            // A fresh view model and view are built on each call, so the controls are rebound to
            // whatever profile the shared model holds at this moment.
            this.editorViewModel = new DigitalFencePluginEditorViewModel(pluginModel);           
            this.editorContent = new View.DigitalFencePluginEditorView()
            {
                DataContext = this.editorViewModel
            };
            // Building the editor view can fire property setters, so the change flag is cleared
            // afterwards and opening the editor is not counted as an edit.
            DigitalFencePluginModel.IsProfileChanged = false;
            return this.editorContent;
        }
    
        /// <summary>
        /// Retrieves the plugin view for summary viewing of the profile.
        /// </summary>
        /// <returns>An object derived from the <see cref="PluginView" /> class.</returns>
        public PluginView GetSummaryViewer()
        {
            // Reuses the single summary view model, so every summary view reads the same shared
            // model.
            this.summaryContent = new View.DigitalFencePluginSummaryView()
            {
                DataContext = this.summaryViewModel
            };
            return this.summaryContent;
        }

        /// <summary>
        /// Gets if current profile has been changed
        /// </summary>
        public bool IsProfileChanged
        {
            get
            {
                // Reads the instance flag on the model, which is a different member from the
                // static DigitalFencePluginModel.IsProfileChanged that the other methods clear.
                return pluginModel.ProfileHasBeenChanged;
            }

            internal set
            {
                pluginModel.ProfileHasBeenChanged = value;
            }
        }

        /// <summary>
        /// Sets the profile. This method is called when the profile has to be set on the plugin. Usually called after creation of the profile plugin, and after the "profile not supported" callback occurs.
        /// </summary>
        /// <param name="profile">The new profile to be set.</param>
        /// <exception cref="InvalidProfileException">Thrown if the plugin is not able to perform such operation on the given profile since the profile's structure is invalid or if the profile might have unexpected behavior when changed by the plugin.</exception>
        [SecurityPermissionAttribute(SecurityAction.Demand, Flags = SecurityPermissionFlag.Assertion | SecurityPermissionFlag.UnmanagedCode)]
        public void SetProfile(XmlDocument profile)
        {
            try
            {
                // Schema validation runs first, so a malformed document is reported as
                // InvalidProfileException before any deserialization is tried.
                this.ValidateXmlProfile(profile);
            }
            catch (XmlSchemaValidationException ex)
            {
                // The validator's message is carried over so the user sees which element failed
                // the schema.
                throw new InvalidProfileException(string.Format(Resources.InvalidProfileStructure, ex.Message));
            }

            using (XmlReader reader = XmlReader.Create(new StringReader(profile.InnerXml)))
            {
                try
                {
                    // This first parse only supplies the version check; the model is not touched
                    // until the version is accepted.
                    Management management = Management.Create(profile);

                    string profileVersion = management.PluginVersion;
                    // Profiles stamped with a newer version than this assembly are refused; equal
                    // or older ones load. The string must parse as a Version or the constructor
                    // throws.
                    if (new Version(profileVersion) > Assembly.GetExecutingAssembly().GetName().Version)
                    {
                        throw new UnsupportedProfileException(string.Format(Resources.UnsupportedProfileVersion, profileVersion));
                    }
                                       
                    // The document is parsed a second time here, and only this result is stored in
                    // the model.
                    pluginModel.Profile.Management = Management.Create(profile);

                    DigitalFencePluginModel.IsProfileChanged = false;
                }                
                catch (InvalidOperationException e)
                {
                    Exception exceptionToClassify = e;
                    // The loop walks the whole InnerException chain so an InvalidProfileException
                    // wrapped at any depth reaches the caller under its own type.
                    do
                    {
                        if (exceptionToClassify is InvalidProfileException)
                        {
                            throw exceptionToClassify;
                        }

                        exceptionToClassify = exceptionToClassify.InnerException;
                    }
                    while (exceptionToClassify != null);

                    // When the chain holds no InvalidProfileException, the original exception is
                    // rethrown.
                    throw e;
                }
            }
        }

        /// <summary>
        /// Clears the current profile. This method is called when the current profile has to be cleared from the plugin.
        /// </summary>
        [SecurityPermissionAttribute(SecurityAction.Demand, Flags = SecurityPermissionFlag.Assertion | SecurityPermissionFlag.UnmanagedCode)]
        public void ClearProfile()
        {
            // Resets the model state, then clears the change flag so an empty profile does not
            // read as unsaved.
            pluginModel.Reset();
            DigitalFencePluginModel.IsProfileChanged = false;
        }

        /// <summary>
        /// Retrieves profile from the plugin. This method is called when a profile has to be retrieved from the plugin.
        /// </summary>
        /// <returns>Returns the current profile from the plugin.</returns>
        [SecurityPermissionAttribute(SecurityAction.Demand, Flags = SecurityPermissionFlag.Assertion | SecurityPermissionFlag.UnmanagedCode)]
        public XmlDocument GetProfile()
        {
            // Reading the profile back for saving is treated as the point where pending changes
            // are committed.
            this.IsProfileChanged = false;

            return DigitalFenceProfileEditor.Utils.Serialize<Management>(this.pluginModel.Profile.Management);
        }

        /// <summary>
        /// Retrieves generic plugin's information.
        /// </summary>
        /// <returns>
        /// Returns string containing generic plugin information which will be shown to the user.
        /// </returns>
        public string GetInfo()
        {
            // Puts the assembly version in place of the "@0@" token in the info text.
            return Resources.Info.Replace("@0@", this.GetVersion().ToString());
        }

        /// <summary>
        /// Retrieves plugin's icon.
        /// </summary>
        /// <returns>Returns a plugin icon object.</returns>
        public System.Drawing.Icon GetIcon()
        {
            return Resources.DigitalFence_v1;
        }

        /// <summary>
        /// Gets solution framework.
        /// </summary>
        public SolutionFramework Solution
        {
            get
            {
                return pluginModel.Solution;
            }
        }
              
        /// <summary>
        /// Retrieves version of plugin, which is also the version of the supported profile structure.
        /// </summary>
        /// <returns>Returns the version number of the plugin.</returns>
        public Version GetVersion()
        {
           // The assembly version also serves as the highest profile version that SetProfile
           // accepts.
           return Assembly.GetExecutingAssembly().GetName().Version;
        }

        /// <summary>
        /// Retrieves help file that describes the plugin.
        /// </summary>
        /// <returns>URI of a web page, which contains help information.</returns>
        /// <exception cref="PluginGeneralException">Thrown when the help files are not available</exception>
        public Uri GetHelp()
        {
            if (this.helpUri != null)
            {
                return this.helpUri;
            }

            // Reached when Init could not extract the help files; the message names the cache
            // folder it tried.
            throw new PluginGeneralException(string.Format(Resources.FailedToExtractHelpFiles, this.helpCacheFolder));
        }

        /// <summary>
        /// Validates that profile is valid. Throws <see cref="InvalidProfileException"/> otherwise
        /// </summary>
        public void ValidateProfile()
        {
           // Throws without a message; the model decides what counts as valid.
           if (!pluginModel.IsProfileValid())
           {
               throw new InvalidProfileException();
           }
        }

        /// <summary>
        /// Performs deinitilization of the plugin after its termination
        /// </summary>
        public void Deinit()
        {
            try
            {
                // Deletes the whole help cache folder recursively. Any failure, such as a missing
                // folder or a locked file, is swallowed.
                Directory.Delete(helpCacheFolder, true);
            }
            catch
            { // Ignore if best effort cleanup failed
            }
        }

        /// <summary>
        /// Performs initialization of the plugin on its startup
        /// </summary>
        public void Init()
        {
            try
            {
                // When extraction fails, helpUri stays null, so GetHelp throws and the help
                // command is disabled.
                Intel.SCSUICommons.Utils.ExtractHelpFiles(this.helpCacheFolder, System.Reflection.Assembly.GetExecutingAssembly());
                this.helpUri = new Uri(Path.Combine(this.helpCacheFolder, "default.htm"));
            }
            catch
            { // ignore the unavailable help page that will cause help command to be disabled in plugin UI
            }
        }
        #endregion

        /// <summary>
        /// Determines if an xml document is valid profile xml according to our schema
        /// </summary>
        /// <param name="xmlDoc">The profile document to validate</param>
        private void ValidateXmlProfile(XmlDocument xmlDoc)
        {
            // The schema is read from resources again on every call and added to the document's
            // own schema set, so calling this on the same document more than once adds the schema
            // again.
            XmlSchema schema = XmlSchema.Read(new StringReader(Resources.DigitalFenceProfileSchema), null);
            xmlDoc.Schemas.Add(schema);
            // With a null handler, the first validation error is thrown as
            // XmlSchemaValidationException, which SetProfile catches.
            xmlDoc.Validate(null);
        }
    }
}
