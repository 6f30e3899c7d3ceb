/*
 * Formats a license plate from a bound string or XML attribute for display. The plate is
 * normalized and its masked form is matched against a fixed list of layouts. On a match, the
 * layout is filled character by character from the plate. Otherwise a dash goes before the first
 * position the mask marks with '9'.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows;
using System.Xml;
using EldaTo.Xml;
using VelteRa3.Utility;
using System.Printing;
using System.Windows.Markup;
using System.Globalization;

namespace VelteRa3
{
    public class RendszamTagoloConverter : IValueConverter
    {
        /// <summary>
        /// Order matters because the first matching layout wins. Each '9' is a slot filled from the
        /// plate, and every other character is copied into the output as written.
        /// </summary>
        static List<string> licensePlatePatterns = new List<string>    { "M99  9999", "CK 99-99", "DT 99-99", "HC 99-99", "CD 99-99", "HA 99-99", "HB 99-99", "HE 99-99", "HF 99-99", "HI 99-99", "HK 99-99", 
                                                                     "HL 99-99", "HM 99-99", "HN 99-99", "HP 99-99", "HR 99-99", "HS 99-99", "HT 99-99", "HV 99-99", "HX 99-99", "MA 99-99", "OT 99-99", 
                                                                     "RA 99-99", "RB 99-99", "RC 99-99", "RR 99-99", "C-C 9999", "C-X 9999", "X-A 9999", "X-B 9999", "X-C 9999", "999999"};

        public Object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            string plate = "";

            // Any value that is neither an attribute nor a string leaves the plate empty, so the
            // converter returns "".
            if (value is XmlAttribute) { plate = ((XmlAttribute)value).Value; }
            if (value is string) { plate = (string)value; }

            plate = MunkalapDataValidator.normalizeLicenseNumber(plate);
            if (plate != "")
            {
                string foundPattern = "";

                //Look for pattern
                string plateDigitsBlinded = MunkalapDataValidator.blindLicenseDigits(plate);
                // Each pattern is normalized the same way as the plate before comparing, so the
                // raw pattern text is used only as the output layout.
                foreach (string pattern in licensePlatePatterns)
                {
                    string pattern2 = MunkalapDataValidator.normalizeLicenseNumber(pattern);
                    if (plateDigitsBlinded == pattern2)
                    {
                        foundPattern = pattern;
                        break;
                    }
                }

                //Fill letters
                if (foundPattern != "")
                {
                    string plateLetters = MunkalapDataValidator.blindLicenseLetters(plate);
                    // The letters are then reduced by deleting every 'A' before filling.
                    plateLetters = plateLetters.Replace("A", ""); //A is belso kulonlegesseg

                    string plateNew = "";

                    // For example, if the remaining letters are "1234", the pattern "CK 99-99"
                    // yields "CK 12-34".
                    foreach (char c in foundPattern)
                    {
                        if (c == '9')
                        {
                            plateNew += plateLetters[0];
                            plateLetters = plateLetters.Remove(0, 1);
                        }
                        else
                        {
                            plateNew += c;
                        }
                    }

                    plate = plateNew;
                }
                    //Special cars
                else
                {
                    int firstSpecialChar = 0;
                    while (firstSpecialChar < plateDigitsBlinded.Length && plateDigitsBlinded[firstSpecialChar] != '9') firstSpecialChar++;
                    // When the mask contains no '9', the normalized plate is returned unchanged.
                    if (firstSpecialChar != plateDigitsBlinded.Length) 
                    { 
                        plate = plate.Insert(firstSpecialChar, "-"); 
                    }
                }
            }

            return plate;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Conversion is one-way, so this converter suits only bindings that never write back.
            throw new NotImplementedException();
        }
    }
}
