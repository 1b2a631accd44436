/*
 * Maps authentication algorithm codes to display names and back for WPF bindings, using one static
 * table that the model classes also use to validate codes and build summaries. A code missing from
 * the table converts to DependencyProperty.UnsetValue rather than a name.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace DigitalFenceProfileEditor.Helper.Converters
{
    public class AuthenticationValueToNameConverter : IValueConverter
    {
        /// <summary>
        /// Only codes 1, 2, 3, 4, 6 and 7 are known, so a value such as 5 fails
        /// Network.IsValidNetwork and WirelessData.IsValidWirelessData. It also makes the summary
        /// lookups throw.
        /// </summary>
        internal static Dictionary<Int32, String> AuthenticationAlgorithmsDictionary = new Dictionary<Int32, String>()
		{
			{ 1, "Open" }, { 2, "Shared Key" }, { 3, "WPA" }, { 4, "WPA-Personal" }, { 6, "WPA2-Enterprise" }, { 7, "WPA2-Personal" }
		};

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A non-Int32 input, including null, gives null rather than UnsetValue.
            if ( !(value is Int32) )
            {
                return null;
            }

            int n = (Int32)value;
            if( AuthenticationAlgorithmsDictionary.ContainsKey(n) ) 
            {
                return AuthenticationAlgorithmsDictionary[n];
            }

            // UnsetValue tells WPF the converter produced no value, so the binding falls back to
            // its FallbackValue or the property default.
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
            // Reverse lookup is a linear, case-sensitive scan of the values; for example,
            // "WPA2-Personal" returns 7.
            foreach (KeyValuePair<int, string> item in AuthenticationAlgorithmsDictionary)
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
