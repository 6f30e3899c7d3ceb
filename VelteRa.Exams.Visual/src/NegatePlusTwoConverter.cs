/*
 * Turns a double into the negative of that value plus 2, so 300 becomes -302, the same off-screen
 * offset ExamWindow computes; any other input and ConvertBack throw.
 */
using System;
using System.Windows.Data;

namespace VelteRa.Exams.Visual
{
    public class NegatePlusTwoConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var inValue = value as double?;
            if (inValue != null)
                return ((double)inValue + 2) * -1;

            throw new NotImplementedException();
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
