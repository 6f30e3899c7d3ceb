using System;
using System.Globalization;
using System.Text;
using System.Windows.Data;

namespace VelteRa3
{
    /// <summary>
    /// Shows a Base64-stored setting (TIPUS STRING-BASE64) as UTF-8 text and stores the edited text
    /// back as Base64. A value that is not Base64 is shown as it is.
    /// </summary>
    public class Base64toUTF8stringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return "";
            try
            {
                return Encoding.UTF8.GetString(System.Convert.FromBase64String(value.ToString()));
            }
            catch (FormatException)
            {
                return value.ToString();
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return System.Convert.ToBase64String(Encoding.UTF8.GetBytes(value == null ? "" : value.ToString()));
        }
    }
}
