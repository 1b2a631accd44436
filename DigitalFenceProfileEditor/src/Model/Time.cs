/*
 * Holds the periodic-wake setting and the S3 sleep duration in seconds, limited to between 300 and
 * 3600 with a default of 900.
 */
using ProfileEditorCommons;
using System;
using System.Xml.Serialization;

namespace DigitalFenceProfileEditor.Model
{
	[Serializable]
	public class Time
	{
		public const int DEFAULTDURATION = 900;
		public const int MINDURATION = 300;
		public const int MAXDURATION = 3600;
		
		private Boolean periodicWakeEnabled;
		private int s3SleepDurationSeconds;

		[XmlElement("PeriodicWakeEnabled")]
		public Boolean PeriodicWakeEnabled
		{
			get { return periodicWakeEnabled; }
			set
			{
				periodicWakeEnabled = value;
				DigitalFencePluginModel.IsProfileChanged = true;
			}
		}

		[XmlElement("S3SleepDurationSeconds")]
		public Int32 S3SleepDurationSeconds
		{
			get { return s3SleepDurationSeconds; }
			set
			{
				// An out-of-range value first resets the stored value to 900 and then throws. For
				// example, assigning 120 leaves 900 in place, and because XmlSerializer also uses
				// this setter, such a value in XML makes deserialization fail.
				if (value < MINDURATION || value > MAXDURATION)
				{
					s3SleepDurationSeconds = DEFAULTDURATION;
					throw new InvalidProfileException(Properties.Resources.S3Sleep_Out_Of_Range);
				}
				else
				{
					s3SleepDurationSeconds = value;
					DigitalFencePluginModel.IsProfileChanged = true;
				}
			}
		}

		/// <summary>
		/// Setting the fields directly keeps construction from raising the changed flag.
		/// </summary>
		public Time()
		{
            periodicWakeEnabled = true;
            s3SleepDurationSeconds = DEFAULTDURATION;
		}

		internal String GetSummary() 
		{
			// Shows the duration in whole minutes by integer division, for example 900/60 = 15 and
			// 330/60 = 5. The duration line is left out when wake is off.
			return Utils.Indent(string.Format(Properties.Resources.PeriodicWake, periodicWakeEnabled ? Properties.Resources.Enabled : Properties.Resources.Disabled), 1) +
				(periodicWakeEnabled? Utils.Indent(string.Format(Properties.Resources.S3SleepDuration, S3SleepDurationSeconds/60, Properties.Resources.S3SleepDurationUnit), 1) : "");
		}

        /// <summary>
        /// The range is checked only when periodic wake is enabled; the message is built from the
        /// two limits.
        /// </summary>
        public bool IsValidTime(out String msg)
        {
            msg = "";
            if (periodicWakeEnabled)
            {
                if (s3SleepDurationSeconds < MINDURATION || s3SleepDurationSeconds > MAXDURATION)
                {
                    msg = string.Format(Properties.Resources.TimeRange, MINDURATION, MAXDURATION);
                    return false;
                }
            }
            return true;
        }
	}
}
