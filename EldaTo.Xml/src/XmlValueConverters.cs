/*
 * Three value converters show a bound node's text as a DateTime and write it back in fixed
 * formats: date and time, date only, or time only. Each Convert parses only strings, through
 * Convert.ToDateTime with the current culture, and returns null when the input is not a string or
 * cannot be parsed. Each ConvertBack accepts only a DateTime and returns null otherwise, which
 * XmlBindingConverter stores as an empty string.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.Windows.Controls;

namespace EldaTo.Xml
{
    public class XmlDateTimeConverter : IXmlValueConverter
    {
        #region IXmlValueConverter Members
        /// <summary>
        /// Value to view
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, XmlNode Node, System.Globalization.CultureInfo culture)
        {
            if ((value != null) && (value is string))
            {
                DateTime t = new DateTime();
                try
                {
                    t = System.Convert.ToDateTime(value);
                }
                catch
                {
                    return null;
                }
                return t;
            }
            return null;
        }
        /// <summary>
        /// View to value
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, XmlNode Node, System.Globalization.CultureInfo culture)
        {
            if ((value != null) && (value is DateTime))
            {
                // Formats as year-month-day, a literal T, then 24-hour time to the second, with no
                // fraction or time zone, using the invariant culture.
                return ((DateTime)value). ToString("yyyy-MM-ddTHH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
            }
            return null;
        }
        #endregion
    }

    public class XmlDateConverter : IXmlValueConverter
    {
        #region IXmlValueConverter Members
        public object Convert(object value, Type targetType, object parameter, XmlNode Node, System.Globalization.CultureInfo culture)
        {
            if ((value != null) && (value is string))
            {
                DateTime t = new DateTime();
                try
                {
                    t = System.Convert.ToDateTime(value);
                }
                catch
                {
                    return null;
                }
                return t;
            }
            return null;
        }
        public object ConvertBack(object value, Type targetType, object parameter, XmlNode Node, System.Globalization.CultureInfo culture)
        {
            if ((value != null) && (value is DateTime))
            {
                // Formats as year-month-day with the current culture, since no culture is passed
                // to ToString.
                return ((DateTime)value).ToString("yyyy-MM-dd");
            }
            return null;
        }
        #endregion
    }

    public class XmlTimeConverter : IXmlValueConverter
    {
        #region IXmlValueConverter Members
        public object Convert(object value, Type targetType, object parameter, XmlNode Node, System.Globalization.CultureInfo culture)
        {
            if ((value != null) && (value is string))
            {
                DateTime t = new DateTime();
                try
                {
                    // A time-only string still parses into a full DateTime, and the parser
                    // supplies its date part.
                    t = System.Convert.ToDateTime(value);
                }
                catch
                {
                    return null;
                }
                return t;
            }
            return null;
        }
        public object ConvertBack(object value, Type targetType, object parameter, XmlNode Node, System.Globalization.CultureInfo culture)
        {
            if ((value != null) && (value is DateTime))
            {
                // Keeps only the 24-hour time of day to the second; the date part is dropped.
                return ((DateTime)value).ToString("HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
            }
            return null;
        }
        #endregion
    }
}
