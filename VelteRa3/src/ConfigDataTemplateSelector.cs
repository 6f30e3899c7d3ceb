/*
 * Chooses a WPF DataTemplate for an XML configuration element. It maps the element's TIPUS
 * attribute to a resource key and looks that key up in the application-wide resources. Null is
 * returned for anything that is not an XmlElement, an element without TIPUS, a TIPUS value outside
 * the mapped list, or a key that is not registered.
 */
using System.Windows;
using System.Windows.Controls;
using System.Xml;

namespace VelteRa3
{
    public class ConfigDataTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {            
            if (item != null && item is XmlElement)
            {
                // Each path that reaches the resource lookup has replaced this empty value through
                // one of the mapped cases, because unmapped and missing TIPUS values return before
                // then.
                string templateSource = "";

                if ((item as XmlElement).Attributes["TIPUS"] != null)
                {
                    // The match is exact and case-sensitive, so "string" or "String" falls to the
                    // default branch and gets no template.
                    switch ((item as XmlElement).Attributes["TIPUS"].Value)
                    {
                        case "STRING":          templateSource = "dtString";        break;
                        case "STRING-BASE64":   templateSource = "dtStringBase64";  break;
                        case "STRINGLIST":      templateSource = "dtStringList";    break;
                        case "BOOLEAN":         templateSource = "dtBoolean";       break;
                        case "INTEGER":         templateSource = "dtInteger";       break;
                        case "FLOAT":           templateSource = "dtFloat";         break;
                        case "DATE":            templateSource = "dtDate";          break;
                        case "TIME":            templateSource = "dtTime";          break;
                        case "DATETIME":        templateSource = "dtDateTime";      break;
                        case "DIR":             templateSource = "dtFolder";        break;
                        case "COMPORT":         templateSource = "dtComPort";       break;
                        case "RELAYSEQUENCE":   templateSource = "dtRelaySequence"; break;
                        default:                                               return null;
                    }
                }
                else return null;      

                // Templates are read from Application.Current.Resources, so these keys must be
                // defined at application level. The cast gives null if a key holds something that
                // is not a DataTemplate.
                if (Application.Current.Resources.Contains(templateSource))
                {
                    return Application.Current.Resources[templateSource] as DataTemplate;
                }
            }

            return null;
        }     
    }
}
