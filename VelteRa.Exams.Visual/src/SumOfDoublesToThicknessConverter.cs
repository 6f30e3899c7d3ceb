using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace VelteRa.Exams.Visual
{
    /// <summary>
    /// Turns the sum of the bound doubles into a uniform Thickness, e.g. 2 and 2 give 4,4,4,4.
    /// </summary>
    public class SumOfDoublesToThicknessConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            return new Thickness(values.OfType<double>().Sum());
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
