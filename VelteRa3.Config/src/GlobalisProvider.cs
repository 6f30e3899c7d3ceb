/*
 * Returns the live configuration's KONFIG/GLOBALIS element, or null if missing or not an extended
 * element.
 */
using EldaTo.Xml;

namespace VelteRa3.Config
{
    public static class GlobalisProvider
    {
        public static XmlExtendedElement GetGlobalisNode()
        {
            return ConfigProvider.Config.SelectSingleNode("KONFIG/GLOBALIS") as XmlExtendedElement;
        }
    }
}
