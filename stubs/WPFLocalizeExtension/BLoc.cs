// Stand-in for WPFLocalizeExtension's BLoc (third-party library, not on the registry): a binding to the localized value of "Assembly:Dict:Key" that follows culture changes.
using System;
using System.Globalization;
using System.Windows.Data;
using WPFLocalizeExtension.Engine;

namespace WPFLocalizeExtension.Extensions
{
    public class BLoc : Binding
    {
        public BLoc(string key) : base(nameof(LocalizeDictionary.Culture))
        {
            Source = LocalizeDictionary.Instance;
            Mode = BindingMode.OneWay;
            Converter = new CultureToValue(key);
        }

        class CultureToValue : IValueConverter
        {
            readonly string key;

            public CultureToValue(string key) { this.key = key; }

            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
                => LocExtension.GetLocalizedValue<object>(key, value as CultureInfo, null);

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
                => throw new NotSupportedException();
        }
    }
}
