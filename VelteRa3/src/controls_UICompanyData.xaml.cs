/*
 * Edits a company-data XML element on a working copy and, on save, registers it with a remote
 * service before writing it back. When the data context changes, the element is copied into a new
 * document at the same XPath. The copy gets the original's schemas, is filled out with possible
 * nodes, and is then bound through the dpCompanyProvider resource. On save, the copy is compared
 * with the original and validated, then sent to the service. Only on success is the ADATOK child
 * copied back and every open WinConfig window asked to press OK. DataChanged is set on any key
 * press and cleared by a successful save or when nothing differs.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Animation;
using EldaTo.Xml;
using VelteRa3.Utility;

namespace VelteRa3 {
    /// <summary>
    /// Interaction logic for UICompanyData.xaml
    /// </summary>
    public partial class UICompanyData : UserControl {
        /// <summary>
        /// The form binds to this working copy; the DataContext element itself stays unchanged
        /// until a save succeeds.
        /// </summary>
        private XmlExtendedDocument tempCegadat;
        /// <summary>
        /// The same XPath locates the edited element both in the copy and in the original's
        /// document.
        /// </summary>
        private string path;
        public UICompanyData() {
            InitializeComponent();
        }

        public static readonly DependencyProperty DataChangedProperty = DependencyProperty.Register("DataChanged", typeof(bool), typeof(UICompanyData), new PropertyMetadata(false));
        public bool DataChanged { get { return (bool)GetValue(DataChangedProperty); } set { SetValue(DataChangedProperty, value); } }
        
        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e) {
            // A null context leaves the previous copy and binding in place.
            if (DataContext == null)
                return;
            tempCegadat = new XmlExtendedDocument();
            path = ((XmlExtendedElement)DataContext).XPath(false);
            // The path must exist in the empty copy before the element's contents can be copied
            // onto the node at that path.
            tempCegadat.AddNodeWithPath(path);
            ((XmlExtendedElement)DataContext).CopyTo(tempCegadat.SelectSingleNode(path));
            tempCegadat.Schemas = ((XmlExtendedElement)DataContext).OwnerDocument.Schemas;
            ((XmlExtendedElement)tempCegadat.SelectSingleNode(path)).AddPossibleNodes(true);

            ((XmlDataProvider)FindResource("dpCompanyProvider")).Document = tempCegadat;
            ((XmlDataProvider)FindResource("dpCompanyProvider")).XPath = path;
        }

        /// <summary>
        /// Relies on tempCegadat and path, which are set only by the data context handler.
        /// </summary>
        private void btnRogzit_Click(object sender, RoutedEventArgs e) {
            // The comparison uses InnerXml strings, so any textual difference counts as a change.
            if (((XmlExtendedElement)tempCegadat.SelectSingleNode(path)).InnerXml != ((XmlExtendedElement)DataContext).InnerXml) {
                if (!UILicenceShop.CompanyDataOK(tempCegadat.SelectSingleNode(path))) {
                    WinMessage.Show("HIBA", "A cégadatoknak meg kell felelni a következő szabályoknak, hogy lehessen programfunkciókat aktiválni:\r\n" + UILicenceShop.CompanyDataHelp());
                    return;
                }
                wcfPRSmirror s = new wcfPRSmirror();
                Utility.PRSmirrorGateway.AnswerBase ab = s.PRSmirrorService.HardwareKeyRegistration(tempCegadat.SelectSingleNode(path).OuterXml);
                // An error code of zero counts as success; any other code shows the failure
                // message and leaves both the original and DataChanged as they were.
                if (ab.errorCodeField == 0) {
                    System.Windows.Forms.MessageBox.Show("Szinkronizálás a központi szerverre sikeres!", "Info", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
                    ((XmlExtendedElement)tempCegadat.SelectSingleNode(path + "/ADATOK")).CopyTo(((XmlExtendedElement)DataContext).SelectSingleNode("ADATOK"));
                    DataChanged = false;

                    // PressOK goes to every open WinConfig window, not only the one hosting this
                    // control.
                    foreach (Window win in App.Current.Windows) {
                        if (win is WinConfig) {
                            ((WinConfig)win).PressOK();
                        }
                    }
                }
                else {
                    System.Windows.Forms.MessageBox.Show("Szinkronizálás a központi szerverre sikertelen!", "Hiba", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                }
            }
            else {
                DataChanged = false;
            }
        }

        private void grCompany_KeyDown(object sender, KeyEventArgs e) {
            // Any key, including navigation keys, marks the data as changed.
            DataChanged = true;
        }
    }
}
