/*
 * Hands out the unconverted configuration: the shared live document itself, or a re-parsed copy
 * keeping only this workstation's LOKALIS section.
 */
using EldaTo.Xml;

namespace VelteRa3.Config
{
    public static class FullConfigProvider
    {
        public static XmlExtendedDocument GetFullConfig()
        {
            // Not a copy: edits made through it change Config.
            return ConfigProvider.Config;
        }

        public static XmlExtendedDocument GetFullLocalConfig()
        {
            XmlExtendedDocument xmlDocument = new XmlExtendedDocument();
            xmlDocument.LoadXml(GetFullConfig().DocumentElement.OuterXml);
            new ActiveWorkstationFilter().RemoveNodes(xmlDocument);
            return xmlDocument;
        }
    }
}
