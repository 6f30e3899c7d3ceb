/*
 * Two one-way WPF value converters for bindings. The first turns a string code into a relative
 * logo image path. The second turns a qualification text into a coloured brush. Each Convert call
 * stands alone and keeps no state, and ConvertBack only throws.
 */
using System;
using System.Windows.Media;
using System.Windows.Data;
using System.Globalization;

namespace VelteRa3
{
    /// <summary>
    /// Converts a code string to a path under images/logok/, falling back to none.png.
    /// </summary>
    public class GyartmanyKodToImageConverter : IValueConverter
    {
        public object Convert(object value,
            Type targetType,
            object parameter,
            CultureInfo culture)
        {
            // The fallback covers null, non-string, empty and unmatched values alike, so the
            // binding always gets a path; an unknown code yields images/logok/none.png.
            string imgName = "none.png";
            if (value != null && value is string
                && (string)value != "")
            {
                // Matching is exact and ordinal, so leading zeros or whitespace miss every case;
                // several codes share one file, e.g. both 66421 and 70658 give suzuki.png.
                switch ((string)value)
                {
                    case "66421":
                    case "70658":
                        imgName = "suzuki.png";
                        break;
                    case "63521":
                        imgName = "opel.png";
                        break;
                    case "63046":
                        imgName = "ford.png";
                        break;
                    case "66877":
                        imgName = "volkswagen.png";
                        break;
                    case "68564":
                        imgName = "skoda.png";
                        break;
                    case "65930":
                        imgName = "toyota.png";
                        break;
                    case "69985":
                        imgName = "chevrolet.png";
                        break;
                    case "63835":
                        imgName = "peugeot.png";
                        break;
                    case "69059":
                        imgName = "renault.png";
                        break;
                    case "66030":
                        imgName = "fiat.png";
                        break;
                    case "64248":
                        imgName = "citroen.png";
                        break;
                    case "69793":
                        imgName = "seat.png";
                        break;
                    case "64444":
                        imgName = "honda.png";
                        break;
                    case "69618":
                        imgName = "kia.png";
                        break;
                    case "64062":
                        imgName = "nissan.png";
                        break;
                    case "63319":
                        imgName = "mazda.png";
                        break;
                    case "68805":
                        imgName = "audi.png";
                        break;
                    case "66981":
                    case "69156":
                    case "67593":
                        imgName = "mercedes.png";
                        break;
                    case "65829":
                    case "664964":
                        imgName = "bmw.png";
                        break;
                    case "64794":
                        imgName = "hyundai.png";
                        break;
                    case "67687":
                        imgName = "volvo.png";
                        break;
                    case "70551":
                        imgName = "mitsubishi.png";
                        break;
                    case "63467":
                        imgName = "dacia.png";
                        break;
                    case "64389":
                        imgName = "trabant.png";
                        break;
                    case "68642":
                        imgName = "lada.png";
                        break;
                    case "68157":
                        imgName = "wartburg.png";
                        break;
                }
            }
            // The result is a relative path string, not an ImageSource; e.g. 63521 becomes
            // images/logok/opel.png, and resolving it is left to the binding target.
            return "images/logok/" + imgName;
        }

        public object ConvertBack(object value,
            Type targetType,
            object parameter,
            CultureInfo culture)
        {
            // Reached only when a binding pushes a value back, such as a TwoWay binding, so
            // bindings using this converter have to be one-way.
            throw new NotImplementedException();
        }
    }


    /// <summary>
    /// Maps one of three qualification texts to a traffic-light colour; anything else gives an
    /// invisible brush.
    /// </summary>
    public class QualificationToBrushConverter : IValueConverter
    {
        public object Convert(object value,
            Type targetType,
            object parameter,
            CultureInfo culture)
        {
            // A new brush is made on each call, so brushes are never shared between bound
            // elements.
            SolidColorBrush brush = new SolidColorBrush();
            if (value != null && value is string)
	        {
                // Exact, case-sensitive match: "Alkalmas" gives green, but "alkalmas" falls to the
                // default branch.
                switch((string)value)
                {
                    case "Alkalmatlan":
                        brush.Color = Colors.Red;
                        break;
                    case "Korlátozottan alkalmas":
                        brush.Color = Colors.Yellow;
                        break;
                    case "Alkalmas":
                        brush.Color = Colors.Green;
                        break;
                    default:
                        // Opacity 0 hides the brush while still returning a Brush, so the target
                        // never receives null.
                        brush.Opacity = 0;
                        break;
                }
	        }else{
                // Null and non-string values get the same invisible brush as unmatched text.
                brush.Opacity = 0;
            }
            return brush;
        }

        public object ConvertBack(object value,
            Type targetType,
            object parameter,
            CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
