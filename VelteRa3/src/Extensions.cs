using System;
using System.Globalization;
using System.Xml;

namespace VelteRa3
{
    public static class Extensions
    {
        /// <summary>
        /// A named paraméterként beérkező xml elem abszolút útvonalon megadott paraméterének neve a string visszatérési értékben.
        /// </summary>
        /// <param name="node"></param>
        /// <param name="path"></param>
        /// <returns></returns>
        public static string GetName(this System.Xml.XmlNode node, string path)
        {
            // Returns null both when nothing matches and when the XPath is invalid.
            try
            {
                return node.SelectSingleNode(path).Name;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// A named paraméterként beérkező xml elem abszolút útvonalon megadott paraméterének literál értéke stringben visszatérve. Ha double, akkor megadott számú decimális jeggyel lesz visszatérve.
        /// </summary>
        /// <param name="node"></param>
        /// <param name="path"></param>
        /// <returns></returns>
        public static string GetValue(this System.Xml.XmlNode node, string path, int decimals = 0)
        {
            string value = null;
            try
            {
                double dbl;
                // Value is null for element nodes, so the path must select an attribute or text
                // node. An element ends in a caught exception and a null result.
                XmlNode valueNode = node.SelectSingleNode(path);
                if (valueNode != null)
                {
                    value = valueNode.Value;
                    // A comma is swapped for a dot before parsing with the invariant culture. With
                    // a comma-decimal culture, "12.36" with decimals 1 gives "12,4", and with the
                    // default 0 decimals "7.6" gives "8". Text that does not parse is returned
                    // unchanged.
                    if (double.TryParse(value.Replace(",", "."), NumberStyles.Float, CultureInfo.InvariantCulture, out dbl))
                        value = dbl.ToString("F" + decimals.ToString());
                }

                // Empty strings and values starting with "--" are treated as missing, so callers
                // get null.
                if (value == null || value == "" || value.StartsWith("--"))
                    value = null;
            }
            catch
            {
            }
            return value;
        }

        /// <summary>
        /// A named paraméterként beérkező xml elem abszolút útvonalon megadott paraméterének literál értéke stringben visszatérve, melyet a unit szöveges tarrtalma (pl. "kg") követ.
        /// </summary>
        /// <param name="node"></param>
        /// <param name="path"></param>
        /// <returns></returns>
        public static string GetValue(this System.Xml.XmlNode node, string path, string unit)
        {
            // The unit is appended only when a value exists, so a missing field stays null instead
            // of showing a lone unit.
            string value = GetValue(node, path);
            if (value != null)
                value += " " + unit;
            return value;
        }

        /// <summary>
        /// A named paraméterként beérkező xml elem abszolút útvonalon megadott paraméterének literál értéke stringben visszatérve. Ha double, akkor megadott számú decimális jeggyel lesz visszatérve, melyet a unit szöveges tarrtalma (pl. "kg") követ.
        /// </summary>
        /// <param name="node"></param>
        /// <param name="path"></param>
        /// <returns></returns>
        public static string GetValue(this System.Xml.XmlNode node, string path, int decimals, string unit)
        {
            string value = GetValue(node, path, decimals);
            if (value != null)
                value += " " + unit;
            return value;
        }

        /// <summary>
        /// An invalid XPath counts as no match.
        /// </summary>
        public static bool Exists(this System.Xml.XmlNode node, string path)
        {
            try
            {
                if (node.SelectSingleNode(path) != null)
                    return true;
                else
                    return false;
            }
            catch
            {
                return false;
            }
        }
    }
}
