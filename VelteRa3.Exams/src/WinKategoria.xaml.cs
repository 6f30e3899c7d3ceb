/*
 * Dialog that lets the user pick one SOR row of the KAT list: it loads the list from the database,
 * binds it through the pKat provider and keeps the chosen name in a SELECTED attribute on the
 * root. On OK the matching row's attributes are copied into the public string fields and OK is
 * set, so callers should read those fields only when OK is true; otherwise they keep "0".
 */
using System.Windows;
using System.Windows.Data;
using System.Xml;
using EldaTo.DataBase;
using VelteRa3.Utility;
using VelteRa3.Config;

namespace VelteRa3.Exams
{
    public partial class WinKategoria : Window
    {
        public bool OK = false;
        private XmlDocument katXML = new XmlDocument();
        public string lsze = "0";
        public string lsze_rogz = "0";
        public string ae = "0";
        public string ae_rogz = "0";
        public string ktd = "0";
        public string ktt = "0";
        public string ffa1 = "0";
        public string ffa2 = "0";
        public string ffa3 = "0";
        public string ffa4 = "0";
        public string ffa5 = "0";

        public WinKategoria(string alreadySelected)
        {
            InitializeComponent();

            // The connection is closed in finally, so a failing query still releases it.
            IBaseX bxDatabase = AT3DB_Access.OpenAT3DB(ConfigProvider.Instance.wcfdatabase.DatabaseAddress.DataSource);
            try
            {
                XmlDocument katXMLTemp = bxDatabase.QueryToXml("ROOT/KAT")[0];
                // Only the first query result is used; its root is reloaded into katXML so the
                // dialog works on its own document.
                katXML.LoadXml(katXMLTemp.DocumentElement.OuterXml);
            }
            finally
            {
                bxDatabase?.Close();
            }

            // SELECTED is added before binding and filled afterwards with alreadySelected, so the
            // preselected name lands in the bound document.
            XmlAttribute attrKat = katXML.CreateAttribute("SELECTED");
            katXML.DocumentElement.Attributes.Append(attrKat);
            XmlDataProvider xmlSource = (XmlDataProvider)FindResource("pKat");
            xmlSource.Document = katXML;
            lbLista.Focus();
            attrKat.Value = alreadySelected;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // The name is compared with each row as it stands; when no row matches, the click
            // does nothing.
            string selected = katXML.DocumentElement.Attributes["SELECTED"].Value;
            XmlNode katNode = null;
            foreach (XmlNode sor in katXML.SelectNodes("KAT/SOR"))
            {
                if (sor.Attributes?["MEGNEVEZES"]?.Value == selected)
                {
                    katNode = sor;
                    break;
                }
            }
            if (katNode == null)
            {
                return;
            }
            lsze = katNode.Attributes["LSZE"].Value;
            lsze_rogz = katNode.Attributes["LSZE_ROGZ"].Value;
            ae = katNode.Attributes["AE"].Value;
            ae_rogz = katNode.Attributes["AE_ROGZ"].Value;
            ktd = katNode.Attributes["KTD"].Value;
            ktt = katNode.Attributes["KTT"].Value;
            ffa1 = katNode.Attributes["FFA1"].Value;
            ffa2 = katNode.Attributes["FFA2"].Value;
            ffa3 = katNode.Attributes["FFA3"].Value;
            ffa4 = katNode.Attributes["FFA4"].Value;
            ffa5 = katNode.Attributes["FFA5"].Value;
            OK = true;
            Close();
        }

        /// <summary>
        /// Cancelling leaves OK false and every field at its earlier value.
        /// </summary>
        private void btnMegsem_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void ContentControl_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // A double-click takes the same path as OK, including doing nothing when no row
            // matches.
            this.btnOK_Click(this, new RoutedEventArgs());
        }
    }
}
