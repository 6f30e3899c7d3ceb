/*
 * Configuration window bound to an XmlDocument through the dpConfig provider, plus three template
 * selectors that pick a DataTemplate from application resources by attributes of XmlElement items.
 * The window closes only through OK, Cancel or PressOK, each of which clears cancelClosing before
 * setting DialogResult. ListDataTemplateSelector and ConfigDataTemplateSelector switch on TIPUS,
 * while TreeDataTemplateSelector looks at FA. All three return null for non-element items and for
 * names absent from the resources.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.ComponentModel;

namespace VelteRa3
{
    /// <summary>
    /// Interaction logic for WinConfig.xaml
    /// </summary>
    public partial class WinConfig : Window
    {
        public WinConfig(System.Xml.XmlDocument Doc)
        {
            InitializeComponent();

            System.Windows.Data.XmlDataProvider dp = (XmlDataProvider)this.FindResource("dpConfig");
            dp.Document = Doc;

            double screenWidth = SystemParameters.PrimaryScreenWidth;
            double screenHeight = SystemParameters.PrimaryScreenHeight;

            double screenAspect = screenWidth / screenHeight;

            // Height follows the screen's aspect ratio, e.g. width 1600 on a 1280x1024 screen
            // (aspect 1.25) gives 1280.
            gMain.Height = gMain.Width / screenAspect;
        }

        /// <summary>
        /// Window_Closing vetoes every close while this is true, so the title bar close button does
        /// nothing.
        /// </summary>
        bool cancelClosing = true;

        /// <summary>
        /// Accepts the window from code exactly as the OK button would; the handler ignores its
        /// arguments, so null is passed.
        /// </summary>
        public void PressOK()
        {
            btnOK_Click(this, null);
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // The veto is lifted before DialogResult is set, since setting it closes the dialog
            // and raises Window_Closing.
            cancelClosing = false;
            this.DialogResult = true;
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = cancelClosing;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            cancelClosing = false;
            this.DialogResult = false;
        }

    }
    /// <summary>
    /// Picks a list item template by TIPUS: COMPANY, REMOTE, USER and FUNCTIONS have their own
    /// templates, any other value gets dtConfigLista, and an element without TIPUS gets dtUnknown.
    /// </summary>
    public class ListDataTemplateSelector : DataTemplateSelector
    {
         public override DataTemplate SelectTemplate(object item, System.Windows.DependencyObject container)
         {
              if (item != null && item is System.Xml.XmlElement)
             {
                 string strTemplateName = "";

                 System.Xml.XmlElement task = item as System.Xml.XmlElement;
                 if (task.Attributes["TIPUS"] != null)
                 {
                     switch (task.Attributes["TIPUS"].Value)
                     {
                         case "COMPANY":
                             strTemplateName = "dtCompany";
                             break;
                         case "REMOTE":
                             strTemplateName = "dtRemote";
                             break;
                         case "USER":
                             strTemplateName = "dtUser";
                             break;
                         case "FUNCTIONS":
                             strTemplateName = "dtLicenceShop";
                             break;
                         default:
                             strTemplateName = "dtConfigLista";
                             break;
                     }
                 }
                 else
                 {
                     strTemplateName = "dtUnknown";
                 }

                 // Only application-level resources are searched; a name absent there yields null.
                 if (Application.Current.Resources.Contains(strTemplateName))
                 {
                     return Application.Current.Resources[strTemplateName] as DataTemplate;
                 }
             }

             return null;

         }
    }

    /// <summary>
    /// An element whose FA is "true", in any letter case, gets dtFaLevel, or dtFa when at least one
    /// child also has FA "true"; every other element gets dtUnknown. For example &lt;X
    /// FA="TRUE"&gt;&lt;Y FA="true"/&gt;&lt;/X&gt; selects dtFa, while &lt;X
    /// FA="true"&gt;&lt;Y/&gt;&lt;/X&gt; stays dtFaLevel.
    /// </summary>
    public class TreeDataTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, System.Windows.DependencyObject container)
        {
            if (item != null && item is System.Xml.XmlElement)
            {
                string strTemplateName = "dtUnknown";

                System.Xml.XmlElement task = item as System.Xml.XmlElement;
                if (task.Attributes["FA"] != null)
                {
                    if (task.Attributes["FA"].Value.ToLower() == "true")
                    {
                        strTemplateName = "dtFaLevel";
                        // Child nodes without attributes, such as text nodes, have null
                        // Attributes, so they are skipped.
                        foreach (System.Xml.XmlNode n in task.ChildNodes)
                        {
                            if (n.Attributes != null && n.Attributes["FA"] != null)
                            {
                                if (n.Attributes["FA"].Value.ToLower() == "true")
                                {
                                    strTemplateName = "dtFa";
                                }
                            }
                        }
                    }
                }
                


                if (strTemplateName == "")
                {
                    return null;
                }
                else
                {
                    if (Application.Current.Resources.Contains(strTemplateName))
                    {
                        return Application.Current.Resources[strTemplateName] as DataTemplate;
                    }
                }
            }

            return null;

        }
    }


    /// <summary>
    /// Chooses the editor template for one configuration value from its TIPUS type name, e.g.
    /// "INTEGER" gives dtInteger and "DIR" gives dtFolder. Matching is case-sensitive, so "integer"
    /// or an element without TIPUS falls to dtUnknown.
    /// </summary>
    public class ConfigDataTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, System.Windows.DependencyObject container)
        {
            if (item != null && item is System.Xml.XmlElement)
            {
                string strTemplateName = "";

                System.Xml.XmlElement task = item as System.Xml.XmlElement;
                if (task.Attributes["TIPUS"] != null)
                {
                    switch (task.Attributes["TIPUS"].Value)
                    {
                        case "STRING":
                            strTemplateName = "dtString";
                            break;
                        case "STRING-BASE64":
                            strTemplateName = "dtStringBase64";
                            break;
                        case "STRINGLIST":
                            strTemplateName = "dtStringList";
                            break;
                        case "BOOLEAN":
                            strTemplateName = "dtBoolean";
                            break;
                        case "INTEGER":
                            strTemplateName = "dtInteger";
                            break;
                        case "FLOAT":
                            strTemplateName = "dtFloat";
                            break;
                        case "DATE":
                            strTemplateName = "dtDate";
                            break;
                        case "TIME":
                            strTemplateName = "dtTime";
                            break;
                        case "DATETIME":
                            strTemplateName = "dtDateTime";
                            break;
                        case "DIR":
                            strTemplateName = "dtFolder";
                            break;
                        case "COMPORT":
                            strTemplateName = "dtComPort";
                            break;
                        case "RELAYSEQUENCE":
                            strTemplateName = "dtRelaySequence";
                            break;
                        default:
                            strTemplateName = "dtUnknown";
                            break;
                    }
                }
                else
                {
                    strTemplateName = "dtUnknown";
                }


                if (Application.Current.Resources.Contains(strTemplateName))
                {
                    return Application.Current.Resources[strTemplateName] as DataTemplate;
                }
            }

            return null;

        }
    }
}
