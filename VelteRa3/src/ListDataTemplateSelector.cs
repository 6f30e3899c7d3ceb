/*
 * Chooses the template for list entries in the configuration window by TIPUS. Unlike the
 * configuration selector, any TIPUS value outside the four named ones falls back to dtConfigLista,
 * so only an element with no TIPUS at all gets null. Templates are read from the resources of the
 * hosting WinConfig window, not from the application.
 */
using System.Windows;
using System.Windows.Controls;
using System.Xml;

namespace VelteRa3
{
    public class ListDataTemplateSelector : DataTemplateSelector
    {
        public ListDataTemplateSelector()
        {
        }

        /// <summary>
        /// Megindítja a DataTemplate megfelelő kiválasztását XML elemek számára a beállításokhoz.
        /// </summary>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item != null && item is XmlElement)
            {
                string templatesource = null;

                if ((item as XmlElement).Attributes["TIPUS"] != null)
                {
                    switch ((item as XmlElement).Attributes["TIPUS"].Value)
                    {
                        // These matches are case-sensitive and exact, so a value like "Company"
                        // gets the dtConfigLista fallback.
                        case "COMPANY": templatesource    = "dtCompany";    break;
                        case "REMOTE":  templatesource    = "dtRemote";     break;
                        case "USER":    templatesource    = "dtUser";       break;
                        case "FUNCTIONS": templatesource  = "dtLicenceShop"; break;
                        default:        templatesource    = "dtConfigLista";     break;
                    }
                }
                else return null;

                // The container must sit inside a WinConfig window, because the next step reads
                // that window's Resources.
                Window lWin = Window.GetWindow(container) as WinConfig;

                if (templatesource != null && lWin.Resources.Contains(templatesource))
                {
                    return lWin.Resources[templatesource] as DataTemplate;
                }
            }

            return null;
        }
    }
}
