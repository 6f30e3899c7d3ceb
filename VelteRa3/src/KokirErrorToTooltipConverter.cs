using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace VelteRa3
{
    /// <summary>
    /// Turns the KÖKIR error text stored on the worksheet (errors joined by "|", or already one per
    /// line) into a message listing each error on its own line; an empty text gives null.
    /// </summary>
    public class KokirErrorToTooltipConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string[] hibak = (value as string ?? "").Split(new[] { "|", "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries)
                .Select(h => h.Trim()).Where(h => h != "").ToArray();
            if (hibak.Length == 0)
                return null;
            return "A munkalap KÖKIR-be küldése sikertelen volt:\r\n - " + string.Join("\r\n - ", hibak);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
