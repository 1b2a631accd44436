/*
 * One-way binding converter from bool to Visibility; ConvertBack always throws, so the converter
 * cannot serve two-way bindings.
 */
using System;
using System.Linq;
using System.Windows.Data;
using System.Globalization;
using System.Windows;

namespace ProfileEditorDLL.Views.Converters {
    public class Bool2VisibilityConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            // Null and non-bool values throw.
            if( !(value is bool) )
                throw new Exception( "Can only convert from boolean to Visibility" );

            // True maps to Visible and false to Hidden, which keeps the element's layout space,
            // unlike Collapsed.
            bool isFalse = (bool)value;

            return isFalse == true ? Visibility.Visible
                : isFalse == false ? Visibility.Hidden
                : Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            throw new NotSupportedException();
        }
    }
}
