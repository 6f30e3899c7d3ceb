/*
 * Gives access to the KONFIG/LOKALIS section of the shared configuration and saves it through
 * ConfigProvider.
 */
using EldaTo.Xml;

namespace VelteRa3.Config
{
    public static class LokalisProvider
    {

        #region Lokális tábla
        public static XmlExtendedElement GetLokalisNode()
        {
            // Picks the LOKALIS element containing a GEP whose AZONOSITO matches the current
            // workstation's ID.
            return ConfigProvider.Config.SelectSingleNode("KONFIG/LOKALIS[GEP/AZONOSITO/@ERTEK = '" + ConfigProvider.Instance.workstation.ID + "']") as XmlExtendedElement;
        }

        public static bool SaveLokalis()
        {
            return ConfigProvider.Instance.SaveConfigToDB();
        }
        #endregion

    }
}
