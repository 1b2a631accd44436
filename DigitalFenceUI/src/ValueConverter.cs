/*
 * WPF binding converters that turn a bool into localized on/off text and turn cipher algorithm
 * values into display names.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;
using Intel.DigitalFence;
using Intel.DigitalFenceUI.Properties;

namespace Intel.DigitalFenceUI
{
    /// <summary>
    /// Converts bool values to the localized on/off text.
    /// </summary>
    class BoolToStateConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string state = Resources.StatusOff;
            // The value is unboxed directly, so a null or non-bool value throws instead of showing
            // either state.
            if ((bool) value)
            {
                state = Resources.StatusOn;
            }

            return state;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Boolean result = false;
            // Only an exact match with the localized "on" text gives true; any other string gives
            // false.
            if (((string)value).Equals(Resources.StatusOn))
            {
                result = true;
            }
            return result;
        }
    }

    /// <summary>
    /// Converts encryption types to their display names.
    /// </summary>
    class EncryptionTypesConverter : IValueConverter
    {
        /// <summary>
        /// Display names of the encryption types.
        /// </summary>
        private Dictionary<Dot11CipherAlgorithm, String> _encryptionTypes;

        /// <summary>
        /// Fixed table of display names. CCMP is shown as "AES", and an algorithm value missing
        /// from this table makes the indexer throw KeyNotFoundException during conversion.
        /// </summary>
        public EncryptionTypesConverter()
        {
            _encryptionTypes = new Dictionary<Dot11CipherAlgorithm, string>();
            _encryptionTypes.Add(Dot11CipherAlgorithm.None, "None");
            _encryptionTypes.Add(Dot11CipherAlgorithm.WEP40, "WEP 40-bit");
            _encryptionTypes.Add(Dot11CipherAlgorithm.TKIP, "TKIP");
            _encryptionTypes.Add(Dot11CipherAlgorithm.CCMP, "AES");
            _encryptionTypes.Add(Dot11CipherAlgorithm.WEP104, "WEP 104-bit");
            _encryptionTypes.Add(Dot11CipherAlgorithm.WPA, "WPA");
            _encryptionTypes.Add(Dot11CipherAlgorithm.WEP, "WEP");
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The runtime type must match exactly, so an array, a derived list or any other type
            // is returned unchanged. Example: a List with CCMP and TKIP becomes a List of strings
            // with "AES" and "TKIP".
            if (value.GetType() == typeof(List<Dot11CipherAlgorithm>))
            {
                return ConvertValues(_encryptionTypes, (List<Dot11CipherAlgorithm>)value);
            }
            else if (value.GetType() == typeof(Dot11CipherAlgorithm))
            {
                return ConvertValues(_encryptionTypes, (Dot11CipherAlgorithm)value);
            }
            return value;
        }

        object ConvertValues(Dictionary<Dot11CipherAlgorithm, string> encryptionTypes, List<Dot11CipherAlgorithm> values)
        {
            // Builds a new list in the same order as the input; duplicates are kept.
            List<string> svalues = new List<string>();
            foreach (Dot11CipherAlgorithm val in values)
            {
                svalues.Add(encryptionTypes[val]);
            }

            return svalues;
        }

        object ConvertValues(Dictionary<Dot11CipherAlgorithm, string> encryptionTypes, Dot11CipherAlgorithm value)
        {
            return encryptionTypes[value];
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // UnsetValue tells the binding not to update the source, so conversion works in one
            // direction only.
            return System.Windows.DependencyProperty.UnsetValue;
        }
    }
}
