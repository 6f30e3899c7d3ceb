/*
 * Maps a bool to an opacity for one-way bindings; ConvertBack throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace VelteRa.Exams.Visual
{
    /// <summary>
    /// Returns 1)1 when true 2)0.2 when false.
    /// </summary>
    public class IsEnabledToOpacityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null or any non-bool value gives 0.2; the int 1 is widened to double, so true
            // returns 1.0.
            return value is bool && (bool)value ? 1 : 0.2;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
