/*
 * Groups the three sections of a profile (network, custom action and time) and validates them in
 * that order, stopping at the first failure. Replacing a section through its setter raises
 * DigitalFencePluginModel.IsProfileChanged.
 */
using System;
using System.Xml.Serialization;

namespace DigitalFenceProfileEditor.Model
{
    [Serializable]
    public class Profile
    {
        private Network network;
		[XmlElement("Network")]
        public Network Network
        {
            get { return network; }
            set { network = value; DigitalFencePluginModel.IsProfileChanged = true; }
        }

        private CustomAction customAction;

		[XmlElement("CustomAction")]
        public CustomAction CustomAction
        {
          get { return customAction; }
          set { customAction = value; DigitalFencePluginModel.IsProfileChanged = true; }
        }

        private Time time;
		[XmlElement("Time")]
		public Time Time
        {
            get { return time; }
            set { time = value; DigitalFencePluginModel.IsProfileChanged = true; }
        }
       
        public Profile()
        {
             this.Network = new Network();
             this.CustomAction = new CustomAction();
            this.Time = new Time();
        }

        /// <summary>
        /// The message from the first failing section is passed out unchanged. A valid network is
        /// required before the custom action or time is looked at.
        /// </summary>
        public bool IsValidProfile(out String msg)
        {
            msg = "";
            if (!this.Network.IsValidNetwork(out msg))
            {
                return false;
            }
            else if (!this.CustomAction.IsValidCustomAction(out msg))
            {
                return false;
            }
            else if (!this.Time.IsValidTime(out msg))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Writes the backing fields directly, so unlike the setters and the constructor it does
        /// not raise the changed flag.
        /// </summary>
        public void Reset()
        {
            network = new Network();
            customAction = new CustomAction();
            time = new Time();
        }
    }
}
