/*
 * Edits company data on a separate copy. When the DataContext element changes, it is copied into a
 * fresh document at the same XPath and bound through the dpCompanyProvider resource, so edits do
 * not touch the original until saved. Saving first compares the copy with the original and checks
 * it with UILicenceShop.CompanyDataOK. It then sends the copy's OuterXml to
 * HardwareKeyRegistration. Only on a zero error code is ADATOK copied back and every open
 * WinConfig asked to press OK. Key presses in the grid set DataChanged.
 */
using VelteRa3.Utility;
using EldaTo.Xml;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace VelteRa3
{
    /// <summary>
    /// Interaction logic for UICompanyData.xaml
    /// </summary>
    public partial class UICompanyData : UserControl
    {
        /// <summary>
        /// Null until the first non-null DataContext arrives. btnRogzit_Click reads it together
        /// with path.
        /// </summary>
        XmlExtendedDocument tempCegadat=null;
        string path;

        public static readonly DependencyProperty DataChangedProperty =
            DependencyProperty.Register("DataChanged", typeof(bool), typeof(UICompanyData), new PropertyMetadata(false));

        public bool DataChanged
        {
            get { return (bool)GetValue(DataChangedProperty); }
            set { SetValue(DataChangedProperty, value); }
        }

        public UICompanyData()
        {
            InitializeComponent();
        }

        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (DataContext == null) return;

            tempCegadat = new XmlExtendedDocument();
            // The original element's XPath is reused inside the copy, so one path string addresses
            // the element in both documents.
            path= ((XmlExtendedElement)DataContext).XPath(false);

            tempCegadat.AddNodeWithPath(path);
            ((XmlExtendedElement)DataContext).CopyTo(tempCegadat.SelectSingleNode(path));
            // The copy gets the original document's Schemas before AddPossibleNodes is called on
            // the copied element.
            tempCegadat.Schemas = ((XmlExtendedElement)DataContext).OwnerDocument.Schemas;
            ((XmlExtendedElement)tempCegadat.SelectSingleNode(path)).AddPossibleNodes(true);

            ((XmlDataProvider)FindResource("dpCompanyProvider")).Document = tempCegadat;
            ((XmlDataProvider)FindResource("dpCompanyProvider")).XPath = path;
        }

        private void btnRogzit_Click(object sender, RoutedEventArgs e)
        {
            // This compares InnerXml text. When copy and original are equal, the else branch only
            // clears DataChanged, with no rule check and no server call.
            if (((XmlExtendedElement)tempCegadat.SelectSingleNode(path)).InnerXml != ((XmlExtendedElement)DataContext).InnerXml) {
                // If the rules fail, the save stops with a message listing CompanyDataHelp, and
                // DataChanged keeps its value.
                if (!UILicenceShop.CompanyDataOK(tempCegadat.SelectSingleNode(path))) {
                    WinMessage.Show("HIBA", "A cégadatoknak meg kell felelni a következő szabályoknak, hogy lehessen programfunkciókat aktiválni:\r\n" + UILicenceShop.CompanyDataHelp());
                    return;
                }

                wcfPRSmirror pr = new wcfPRSmirror();
                // Success means an errorCodeField of zero. Any other value shows an error and
                // returns, leaving DataChanged and the original unchanged.
                if (pr.PRSmirrorService.HardwareKeyRegistration(tempCegadat.SelectSingleNode(path).OuterXml).errorCodeField == 0) { 
                    System.Windows.Forms.MessageBox.Show("Szinkronizálás a központi szerverre sikeres!", "Info", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);

                    ((XmlExtendedElement)tempCegadat.SelectSingleNode(path + "/ADATOK")).CopyTo(((XmlExtendedElement)DataContext).SelectSingleNode("ADATOK"));
                    // DataChanged is cleared only after the copy's ADATOK child has been written
                    // into the original's ADATOK. Other children of the edited element are not
                    // copied back.
                    DataChanged = false;

                    // Every open WinConfig window receives PressOK, and only after a successful
                    // save.
                    foreach (System.Windows.Window win in System.Windows.Application.Current.Windows) { if (win is WinConfig) { ((WinConfig)win).PressOK(); } }
                }
                else
                { 
                    System.Windows.Forms.MessageBox.Show("Szinkronizálás a központi szerverre sikertelen!", "Hiba", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                    return;
                }
            }
            else
            {
                DataChanged = false;
            }
        }

        private void grCompany_KeyDown(object sender, KeyEventArgs e)
        {
            // Any key press in the grid sets DataChanged, even one that edits nothing. Only
            // btnRogzit_Click clears it.
            DataChanged = true;
        }
    }
}
