/*
 * Holds one loaded plugin editor with its DLL path, validation state and app domain, and guards
 * the calls into it. Init and Deinit run the plugin's own Init and Deinit through
 * ThreadInvoker.RunWithTimeout, each with its own timeout constant. A private flag records whether
 * Init finished, so Deinit only tears down an initialized plugin, whether it is called directly or
 * from the finalizer. Equals treats two wrappers as the same plugin when their DLLs share a
 * directory, or when both are valid and their Solution values are equal.
 */
using System;
using System.Security.Policy;
using System.IO;
using ProfileEditorCommons;
using System.Security.Permissions;

namespace ProfileEditorDLL.Models {
    internal class PluginEditor {
        internal const int InitTimeout              = 10;
        internal const int DeinitTimeout            = 30;
        internal const int ValidateTimeout          = 5;
        private bool initialized;

        internal PluginEditor() {
            this.Valid = false;
            this.initialized  = false;
        }

        /// <summary>
        /// Runs Deinit only if Init completed and no Deinit has run since, so an explicitly
        /// deinitialized plugin is not torn down twice.
        /// </summary>
        ~PluginEditor() {
            if(this.initialized) {
                this.Deinit();
            }
        }

        internal IPluginEditor_1_0 Editor { get; set; }
        internal AppDomain Domain { get; set; }
        internal String DllPath { get; set; }
        internal bool Valid { get; set; }
        internal String ValidationErrorMessage { get; set; }

        public override bool Equals(object obj) {
            if( !(obj is PluginEditor) )
                return false;

            var editor = obj as PluginEditor;
            /* We will assume plugins in same directory are same */

            return (Path.GetDirectoryName(editor.DllPath) == Path.GetDirectoryName(this.DllPath)) ||
                   ( (editor.Valid && this.Valid) && editor.Editor.Solution.Equals(this.Editor.Solution) );
        }

        internal void Init(){
            if(Editor != null) {
                ThreadInvoker threadInvoker = new ThreadInvoker();
                threadInvoker.RunWithTimeout(()=>Editor.Init(), InitTimeout );
                // Set only after RunWithTimeout returns; if the call throws, the exception leaves
                // Init with the flag still false.
                this.initialized = true;
            }
        }

        internal void Deinit() {
            if(this.Editor != null && this.initialized) {
                try {
                    ThreadInvoker threadInvoker = new ThreadInvoker();
                    threadInvoker.RunWithTimeout(()=>Editor.Deinit(), DeinitTimeout );
                } catch {
                    /* we are quitting anyway. No exceptions are permitted here. */
                }
            }
            // Cleared even when Editor is null or the plugin's Deinit threw, so later calls and
            // the finalizer do nothing.
            this.initialized  = false;
        }

    }
}
