/*
 * Maps stored text to a boolean for the view and back. Any string starting with T, t or 1 reads as
 * true, so TRUE, true and 1 give true, while yes, 0 and null give false.
 */
using System;
using System.Windows.Data;

namespace EldaTo.Xml
{
    public class XmlBooleanConverter : IValueConverter
    {
        #region IValueConverter Members
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
                return false;
            if (value.ToString().ToUpper().StartsWith("T"))
                return true;
            if (value.ToString().ToUpper().StartsWith("1"))
                return true;
            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null && value is bool)
            {
                if ((bool)value)
                    return "true";
                else
                    return "false";
            }
            // Anything other than a bool, null included, is written back as the string false.
            return "false";
        }
        #endregion
    }
}
