/*
 * Top-level model for the plugin: it owns the profile tree, a solution descriptor with a fixed
 * GUID and title, and a process-wide dirty flag. Every model setter raises that flag. Validation
 * delegates down to Profile.IsValidProfile, and Reset replaces the profile's sections.
 */
using ProfileEditorCommons;
using System;

namespace DigitalFenceProfileEditor.Model
{
    public class DigitalFencePluginModel
    {
        private readonly SolutionFramework solution = new SolutionFramework()
        {
            PluginGuid = new Guid("e8c6bb4d-eda0-4859-bc7a-197cf252cf88"),
            Title = Properties.Resources.Title
        };
        public SolutionFramework Solution { get { return solution; } }

        /// <summary>
        /// A single static flag is shared by all instances. Setters in Management, ManagedElement,
        /// Profile, Network, Time, DomainSuffix and DNSServers set it to true whenever they run.
        /// </summary>
        internal static bool IsProfileChanged { set; get; }
        /// <summary>
        /// Instance wrapper over the static flag, so it can be read and written through an object
        /// reference.
        /// </summary>
        public bool ProfileHasBeenChanged { set { DigitalFencePluginModel.IsProfileChanged = value; } get { return DigitalFencePluginModel.IsProfileChanged; } }

        private DigitalFenceProfileModel profile;
        public DigitalFenceProfileModel Profile { get { return profile; } set { profile = value; } }

        /// <summary>
        /// Either returns true or throws InvalidProfileException carrying the first validation
        /// message; it never returns false.
        /// </summary>
        internal bool IsProfileValid()
        {
            String msgValid;
            if (!profile.Management.ManagedElement.Profile.IsValidProfile(out msgValid))
            {
                throw new InvalidProfileException(msgValid); 
            }
            return true;
        }

        public DigitalFencePluginModel()
        {
            profile = new DigitalFenceProfileModel();
        }

        /// <summary>
        /// Replaces the network, custom action and time sections in place; the Management and
        /// ManagedElement objects are kept.
        /// </summary>
        public void Reset()
        {
          profile.Management.ManagedElement.Profile.Reset();
        }
    }
}
