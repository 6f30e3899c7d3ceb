using System;


using EldaTo.Toolbox;
using EldaTo.Xml;

using VelteRa3.Worksheet;
using VelteRa3.Config;
using VelteRa3.Utility;
using EldaTo.DataBase;

namespace VelteRa3
{
    /// <summary>
    /// Both directions use the thread's current culture, not the culture argument. Non-double
    /// values convert to null, and text that fails to parse converts back to null instead of
    /// throwing.
    /// </summary>
    public class DoubleConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null && value is double)
            {
                return value.ToString();
            }
            return null;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null && value is string)
            {
                try
                {
                    return System.Convert.ToDouble(value);
                }
                catch
                {
                }
            }
            return null;
        }
    }
}
