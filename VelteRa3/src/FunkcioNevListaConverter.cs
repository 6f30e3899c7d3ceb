using System;
using System.Globalization;
using System.Windows.Data;
using VelteRa3.Config;

namespace VelteRa3
{
    /// <summary>
    /// Function number to its name from the config resources; an unknown number is shown as it is.
    /// </summary>
    public class FunkcioNevListaConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is byte number && ConfigProvider.Resources.Functions().TryGetValue(number, out string nev))
                return nev;
            return value?.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
