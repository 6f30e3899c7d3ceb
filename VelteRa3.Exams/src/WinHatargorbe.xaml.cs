/*
 * Lets the user pick one entry of the FEKHATARGORBE dictionary from the database and stores its ID
 * in the worksheet passed to the constructor. The constructor fills and sorts the list and closes
 * the database connection even if the query fails. OK or a double-click writes the selected ID to
 * FEK/@HATARGORBE_SORSZAM of the last VIZSGALAT and closes with DialogResult true, while Cancel
 * closes with false.
 */
using VelteRa3.Config;
using VelteRa3.Utility;
using EldaTo.Toolbox;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml;

namespace VelteRa3.Exams
{
    using EldaTo.Xml;

    /// <summary>
    /// Interaction logic for WinHatargorbe.xaml
    /// </summary>
    public partial class WinHatargorbe : Window
    {
        XmlExtendedDocument munkalap;

        public WinHatargorbe(XmlExtendedDocument ml)
        {
            InitializeComponent();

            munkalap = ml;

            var db = AT3DB_Access.OpenAT3DB(ConfigProvider.Instance.wcfdatabase.DatabaseAddress.DataSource);
            try
            {
                var szotar = db.QueryToXml("ROOT/SZOTAR/FEKHATARGORBE")[0];
                foreach (XmlElement elem in szotar.DocumentElement.SelectNodes("ELEM"))
                {
                    // Each row shows GYARTMANY, TIPUS and KIVITEL separated by spaces with EVJARAT
                    // in parentheses, as in "A B C (D)"; the ID is kept in Tag so the rows can be
                    // sorted by their text.
                    string item = elem.GetValueAsString("@GYARTMANY") + " " + elem.GetValueAsString("@TIPUS") + " " + elem.GetValueAsString("@KIVITEL") + " (" + elem.GetValueAsString("@EVJARAT") + ")";

                    lbHatargorbek.Items.Add(new ListBoxItem() { Content = item, Tag = elem.GetValueAsString("@ID") });
                }

                lbHatargorbek.Items.SortDescriptions.Add(
                    new System.ComponentModel.SortDescription("Content", System.ComponentModel.ListSortDirection.Ascending));
            }
            finally { db?.Close(); }
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // With nothing selected the cast gives null and reading Tag throws; the catch
                // swallows it, so the dialog still closes with true and the worksheet is left
                // unchanged.
                setNodeValue("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/FEK/@HATARGORBE_SORSZAM", (lbHatargorbek.SelectedItem as ListBoxItem).Tag as string);
            }
            catch { }

            DialogResult = true;
        }

        private void btnMegsem_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private bool setNodeValue(string XPath, string Value)
        {
            try
            {
                var node = munkalap.AddNodeWithPath(XPath);
                node.Value = Value;

                return true;
            }
            catch
            {
                return false;
            }
        }

        private void lbHatargorbek_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Passes null event arguments, which btnOK_Click never reads.
            btnOK_Click(this, null);
        }
    }
}
