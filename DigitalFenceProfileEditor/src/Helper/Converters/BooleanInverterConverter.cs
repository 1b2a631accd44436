/*
 * One-way WPF converter that binds a boolean target to the negation of a boolean source.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace DigitalFenceProfileEditor.Helper.Converters
{
    [ValueConversion(typeof(Boolean), typeof(Boolean))]
    class BooleanInverterConverter : IValueConverter
    {

        #region IValueConverter 成员

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only a Boolean target type is accepted; other targets throw before the value is
            // touched.
            if (targetType != typeof(Boolean))
            {
                throw new InvalidOperationException("The target must be a boolean");
            }

            // The value must be a boxed Boolean, otherwise the unboxing cast throws.
            return !(Boolean)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Two-way bindings are refused.
            throw new NotSupportedException();
        }

        #endregion
    }
}
