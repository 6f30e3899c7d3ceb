/*
 * A one-way WPF value converter that shows a plate number in its usual printed layout. It
 * normalizes the input with MunkalapDataValidator, replaces digits with '9' and compares the
 * result with each layout in the table after that layout is normalized too. On a match the layout
 * is filled with the plate's digits. Otherwise a separator goes before the first digit, or two
 * spaces for four letters followed by three digits.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;
using System.Xml;

namespace VelteRa3.Utility
{
    public class RendszamTagoloConverter : IValueConverter
    {
        /// <summary>
        /// '9' marks a digit position, and every other character is printed as written. Layouts are
        /// tried in order, and the first whose letters-and-digits form equals the blinded plate
        /// wins.
        /// </summary>
        private static List<string> licensePlatePatterns = new List<string> {
        "M99  9999",
        "CK 99-99", "DT 99-99", "HC 99-99", "CD 99-99", "HA 99-99", "HB 99-99", "HE 99-99", "HF 99-99", "HI 99-99", "HK 99-99", "HL 99-99", "HM 99-99", "HN 99-99", "HP 99-99", "HR 99-99", "HS 99-99", "HT 99-99", "HV 99-99", "HX 99-99", "MA 99-99", "OT 99-99", "RA 99-99", "RB 99-99", "RC 99-99", "RR 99-99",
        "C-C 9999", "C-X 9999", "X-A 9999", "X-B 9999", "X-C 9999",
        "999999"
    };

        /// <summary>
        /// Accepts an XmlAttribute or a string. Any other value, including null, is treated as an
        /// empty plate and returned as "".
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string license = "";
            if (value is XmlAttribute)
            {
                license = ((XmlAttribute)value).Value;
            }
            if (value is string)
            {
                license = (string)value;
            }

            license = MunkalapDataValidator.normalizeLicenseNumber(license);

            if (license != "")
            {
                string licensePlatePattern = "";
                string filteredLicenseFormatStr = MunkalapDataValidator.blindLicenseDigits(license);

                foreach (var pattern in licensePlatePatterns)
                {
                    // For example, "CK 99-99" normalizes to "CK9999" and matches the plate
                    // "CK1234", whose blinded form is also "CK9999".
                    string normalizedLicensePlatePattern = MunkalapDataValidator.normalizeLicenseNumber(pattern);
                    if (filteredLicenseFormatStr == normalizedLicensePlatePattern)
                    {
                        licensePlatePattern = pattern;
                        break;
                    }
                }

                if (licensePlatePattern != "")
                {
                    // Letters become 'A' and are then removed, leaving only the digits in order.
                    // "CK1234" gives "AA1234" and then "1234".
                    string licenseWithoutDigits = MunkalapDataValidator.blindLicenseLetters(license).Replace("A", "");
                    string licenseFormattedStr = "";
                    // Each '9' takes the next digit, and the layout's letters and separators are
                    // copied. "CK 99-99" with "1234" gives "CK 12-34". The match guarantees as
                    // many digits as '9' positions.
                    foreach (var c in licensePlatePattern)
                    {
                        if (c == '9')
                        {
                            licenseFormattedStr += licenseWithoutDigits[0];
                            licenseWithoutDigits = licenseWithoutDigits.Remove(0, 1);
                        }
                        else
                        {
                            licenseFormattedStr += c;
                        }
                    }
                    license = licenseFormattedStr;
                }
                else
                {
                    // i ends at the first digit of the plate, or at its length when the plate has
                    // no digits, which is left unchanged.
                    int i = 0;
                    while ((i < filteredLicenseFormatStr.Length) && (filteredLicenseFormatStr[i] != '9'))
                    {
                        i++;
                    }
                    if (i != filteredLicenseFormatStr.Length)
                    {
                        // Four letters followed by three digits get two spaces: "ABCD123" becomes
                        // "ABCD 123" and then "AB CD 123". The later insert at index 2 leaves the
                        // first one in place.
                        if ((license.Length == 7) && (i == 4))
                        {
                            license = license.Insert(i, " ").Insert(2, " ");
                        }
                        else
                        {
                            // Otherwise a hyphen goes before the first digit: "ABC123" becomes
                            // "ABC-123".
                            license = license.Insert(i, "-");
                        }
                    }
                }
            }
            return license;
        }

        /// <summary>
        /// Only one-way bindings are supported, and converting back always throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
