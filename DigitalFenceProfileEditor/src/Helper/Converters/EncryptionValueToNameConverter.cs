/*
 * Maps encryption (cipher) algorithm codes to display names and back for WPF bindings, using one
 * static table that the model classes also use for validation and summaries. Unknown codes convert
 * to DependencyProperty.UnsetValue.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace DigitalFenceProfileEditor.Helper.Converters
{
    public class EncryptionValueToNameConverter : IValueConverter
    {
        /// <summary>
        /// Keys are sparse: 0, 1, 2, 4, 5, 256 and 257. A value such as 3 is rejected by
        /// Network.IsValidNetwork and WirelessData.IsValidWirelessData, and would throw in the
        /// summary lookups.
        /// </summary>
        internal static Dictionary<Int32, String> EncryptionAlgorithmsDictionary = new Dictionary<Int32, String>()
		{
			{ 0, "None" }, { 1, "WEP 40" }, { 2, "TKIP" }, {4, "AES CCMP"}, {5, "WEP 104"}, {256, "WPA or RSN Use Group"}, {257, "WEP"}
		};

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A non-Int32 input, including null, gives null rather than UnsetValue.
            if (!(value is Int32))
            {
                return null;
            }

            int n = (Int32)value;
            if (EncryptionAlgorithmsDictionary.ContainsKey(n))
            {
                return EncryptionAlgorithmsDictionary[n];
            }

            return DependencyProperty.UnsetValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            // Any non-string value, including null, throws FormatException.
            if (!(value is String))
            {
                throw new FormatException();
            }

            string name = value as string;
            // Linear, case-sensitive search by name; for example, "AES CCMP" returns 4, and an
            // unmatched name returns UnsetValue.
            foreach (KeyValuePair<int, string> item in EncryptionAlgorithmsDictionary)
            {
                if (name == item.Value)
                {
                    return item.Key;
                }
            }

            return DependencyProperty.UnsetValue;

        }

    }
}
