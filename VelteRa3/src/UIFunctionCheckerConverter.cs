/*
 * Value converter for WPF bindings that turns a boolean into a brush: true or null gives light
 * gray and false gives red. Converting back is not supported and throws.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace VelteRa3 {
    public class UIFunctionCheckerConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            SolidColorBrush colorBrush = new SolidColorBrush();
            colorBrush.Color = Colors.LightGray;
            // Null returns the light gray default before the unboxing cast below, which would
            // throw on null.
            if (value == null) {
                return colorBrush;
            }
            // A value that is not a boxed bool makes this cast throw.
            if ((bool)value) {
                colorBrush.Color = Colors.LightGray;
            }
            else {
                colorBrush.Color = Colors.Red;
            }
            return colorBrush;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            throw new NotSupportedException();
        }
    }
}
