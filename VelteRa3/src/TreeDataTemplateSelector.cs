/*
 * Decides how a configuration tree node is drawn from its FA attribute, compared
 * case-insensitively with "true". An FA element gets dtFaLevel, or dtFa if at least one direct
 * child also has FA="true". For example, <A FA="true"><B FA="true"/></A> gives A dtFa and B
 * dtFaLevel. Elements without FA="true" get null.
 */
using System.Windows;
using System.Windows.Controls;
using System.Xml;

namespace VelteRa3
{
    public class TreeDataTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// DataTemplate megfelelő kiválasztásának megindítása.
        /// </summary>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item != null && item is XmlElement)
            {
                string templatesource = null;

                if ((item as XmlElement).Attributes["FA"] != null && (item as XmlElement).Attributes["FA"].Value.ToLower() == "true")
                {
                    templatesource = "dtFaLevel";

                    // The loop does not stop at the first match, but the outcome is the same
                    // because a match only ever sets dtFa.
                    foreach (XmlNode child in (item as XmlElement).ChildNodes)
                    {
                        // Text and comment children have null Attributes, so the null test lets
                        // the loop skip them.
                        if (child.Attributes != null && child.Attributes["FA"] != null && child.Attributes["FA"].Value.ToLower() == "true")
                        {
                            templatesource = "dtFa";
                        }
                    }
                }

                if (templatesource == null)
                {
                    return null;
                }
                else if (Application.Current.Resources.Contains(templatesource))
                {
                    return Application.Current.Resources[templatesource] as DataTemplate;
                }
            }

            return null;
        }
    }
}
