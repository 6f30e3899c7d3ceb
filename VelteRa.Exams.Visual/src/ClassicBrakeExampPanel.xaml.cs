/*
 * Binding converter that returns a double unchanged but turns exactly 0.0 into null. Anything that
 * is not a boxed double, including an int, throws.
 */
using System;
using System.Windows.Data;

namespace VelteRa.Exams.Visual {
  public class ZeroToNullConverter : IValueConverter {
    public object Convert (object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
      if (value == null || !(value is double)) throw new ArgumentException ("Value must be non null double.");
      if ((double)value == 0) return null;
      return value;
    }
    public object ConvertBack (object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
      throw new NotSupportedException ();
    }
  }
}
