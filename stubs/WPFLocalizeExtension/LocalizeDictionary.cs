// Stand-in for WPFLocalizeExtension's LocalizeDictionary (third-party library, not on the registry): holds the culture used for lookups.
using System.ComponentModel;
using System.Globalization;

namespace WPFLocalizeExtension.Engine
{
    public class LocalizeDictionary : INotifyPropertyChanged
    {
        public static LocalizeDictionary Instance { get; } = new LocalizeDictionary();

        CultureInfo culture = CultureInfo.CurrentUICulture;

        public CultureInfo Culture
        {
            get => culture;
            set
            {
                culture = value ?? CultureInfo.InvariantCulture;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Culture)));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
