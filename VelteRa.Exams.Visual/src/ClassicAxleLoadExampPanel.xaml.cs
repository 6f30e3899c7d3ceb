/*
 * Binding converter that gives two spaces plus the parameter text when both value and parameter
 * are non-null, for example "  kg", and an empty string otherwise.
 */
using System;
using System.Windows.Data;

namespace VelteRa.Exams.Visual {
  public class UnitIfNotNullConverter : IValueConverter {
    public object Convert (object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
      return value == null || parameter == null ? "" : "  " + parameter.ToString ();
    }
    public object ConvertBack (object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
      throw new NotSupportedException ();
    }
  }
}
