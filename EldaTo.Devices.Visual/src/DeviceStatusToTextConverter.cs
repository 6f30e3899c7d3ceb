/*
 * Turns a ConnectionStatus value into localized text for one-way WPF bindings. Each enum member
 * maps to the key "str:ConnectionStatus." plus its name. A value that is not a ConnectionStatus,
 * including null, and any status outside the five listed cases give null. ConvertBack throws
 * NotSupportedException, so the converter cannot be used in a two-way binding.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using EldaTo.Localize;

namespace EldaTo.Devices.Visual
{
    public class DeviceStatusToTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is ConnectionStatus)
            {
                switch ((ConnectionStatus)value)
                {
                    case ConnectionStatus.None:
                        return Loki.Localize("str:ConnectionStatus.None");

                    case ConnectionStatus.Disconnected:
                        return Loki.Localize("str:ConnectionStatus.Disconnected");

                    case ConnectionStatus.Connecting:
                        return Loki.Localize("str:ConnectionStatus.Connecting");

                    case ConnectionStatus.Connected:
                        return Loki.Localize("str:ConnectionStatus.Connected");

                    case ConnectionStatus.Disconnecting:
                        return Loki.Localize("str:ConnectionStatus.Disconnecting");
                }
            }

            // Falling through here covers both a non-ConnectionStatus input and an enum value
            // without a case above.
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
