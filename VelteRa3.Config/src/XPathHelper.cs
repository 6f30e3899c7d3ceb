/*
 * Turns any string into an XPath literal: double quotes when it has none, single quotes otherwise,
 * and a concat() around each double quote when both kinds occur.
 */
namespace VelteRa3.Config
{
    /// <summary>
    /// Tetszőleges szöveg biztonságos XPath literállá alakítása.
    /// </summary>
    internal static class XPathHelper
    {
        public static string Literal(string value)
        {
            if (value == null)
            {
                return "\"\"";
            }

            if (!value.Contains("\""))
            {
                return "\"" + value + "\"";
            }

            if (!value.Contains("'"))
            {
                return "'" + value + "'";
            }

            // For example, a"b'c becomes concat("a", '"', "b'c").
            return "concat(\"" + value.Replace("\"", "\", '\"', \"") + "\")";
        }
    }
}
