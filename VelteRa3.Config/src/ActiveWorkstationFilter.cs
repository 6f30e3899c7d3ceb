/*
 * Trims a configuration document to the current workstation's local section by removing each
 * KONFIG/LOKALIS whose GEP/AZONOSITO/@ERTEK differs from the workstation ID.
 */
using System.Xml;

namespace VelteRa3.Config
{
    public class ActiveWorkstationFilter : IConfigFilter
    {
        public void RemoveNodes(XmlDocument Converted)
        {
            // Needs ConfigProvider.Instance; when no section matches, this is null and every
            // LOKALIS is removed.
            XmlElement activeWorkstationNode = Converted.SelectSingleNode("KONFIG/LOKALIS[GEP/AZONOSITO/@ERTEK = \"" + ConfigProvider.Instance.workstation.ID + "\"]") as XmlElement;
            
            // remove all LOKALIS node without the activeWorkstationNode
            foreach (XmlNode localisNode in Converted.SelectNodes("KONFIG/LOKALIS"))
            {
                if (localisNode != activeWorkstationNode)
                    localisNode.ParentNode.RemoveChild(localisNode);
            }
        }
    }
}
