/*
 * A one-way binding converter that turns a double into a Thickness equal on all four sides.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace VelteRa.Exams.Visual
{
    /// <summary>
    /// Turns a double into a uniform Thickness, e.g. 2 gives 2,2,2,2.
    /// </summary>
    public class DoubleToThicknessConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null or non-double value, such as a boxed int, gives a zero Thickness instead of
            // throwing.
            return new Thickness(value is double ? (double)value : 0);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Converting back is unsupported, so two-way bindings through this converter throw.
            throw new NotSupportedException();
        }
    }
}
