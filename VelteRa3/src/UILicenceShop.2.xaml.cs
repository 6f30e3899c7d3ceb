/*
 * UILicenceShop shows a licence table and submits it together with a short username and password.
 * On load it first checks the company data in the configuration; if that check fails, it shows
 * only the company-data panel. Otherwise a 200 ms timer builds a LicenceProvider, binds its Tabla
 * document to the dpLicenceProvider resource and builds the grid columns: two fixed text columns
 * plus one UILicenceChecker column per KLIENS_NEVEK node. The buy button shows the sync panel and
 * starts a second timer, whose tick calls Provider.Save and rebinds the table.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using VelteRa3.Config;
using EldaTo.Xml;
using VelteRa3.Utility;
using System.Windows.Data;
using System.Xml;

namespace VelteRa3
{
    public partial class UILicenceShop : UserControl
    {
        private LicenceProvider Provider;

        public UILicenceShop()
        {
            InitializeComponent();
        }

		/// <summary>
		/// Returns true only if every rule holds. ROVID_NEV has at least 6 characters and contains
		/// a space; IRSZ is exactly 4 characters that parse as an int; TELEPULES has at least 3
		/// characters; CIM has at least 8 characters and contains a space. For example, "Abc Kft"
		/// passes (7 characters, two parts) while "AbcKft" fails. Split(' ') counts any space as a
		/// break, even a trailing one.
		/// </summary>
		public static bool CompanyDataOK(XmlNode cegNode)
		{
			String rovidnev = cegNode.GetValueAsString("ADATOK/@ROVID_NEV");
			String irsz = cegNode.GetValueAsString("ADATOK/@IRSZ");
			String telepules = cegNode.GetValueAsString("ADATOK/@TELEPULES");
			String cim = cegNode.GetValueAsString("ADATOK/@CIM");

			int i;
			if (rovidnev.Length < 6 || rovidnev.Split(' ').Length < 2 || irsz.Length != 4
				|| !Int32.TryParse(irsz, out i) || telepules.Length < 3 || cim.Length < 8
				|| cim.Split(' ').Length < 2)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Returns the same four rules that CompanyDataOK checks, one per line, joined by CRLF.
		/// </summary>
		public static String CompanyDataHelp()
		{
			return " - A rövid cégnév legalább két szó, melyek a szóközzel együtt legalább 6 karaktert tesznek ki." + "\r\n" +
					" - Az irányítószám pontosan négy karakter, melyek csak számjegyek lehetnek." + "\r\n" +
					" - A település neve legalább három karakter." + "\r\n" +
					" - A cím legalább két szó, melyek a szóközzel együtt legalább 8 karaktert tesznek ki.";
		}

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
			if (!CompanyDataOK(ConfigProvider.Instance.Converted.SelectSingleNode("KONFIG/GLOBALIS/CEG")))
			{
				gSzinkronizalas.Visibility = Visibility.Collapsed;
				gCegadatok.Visibility = Visibility.Visible;
				return;
			}

			// The work is deferred to a timer tick so the Loaded handler returns before
			// LicenceProvider is created.
			tSzinkronizalasStart = new System.Windows.Forms.Timer();
			tSzinkronizalasStart.Interval = 200;
			tSzinkronizalasStart.Tick += new EventHandler(tSzinkronizalasStart_Tick);
			tSzinkronizalasStart.Start();

			// This timer is only created and wired here; btnVasarlas_Click starts it.
			tVasarlasStart = new System.Windows.Forms.Timer();
			tVasarlasStart.Interval = 200;
			tVasarlasStart.Tick += new EventHandler(tVasarlasStart_Tick);
		}


		private GridViewColumn addColumn(GridView grid, String header, String path)
		{
			GridViewColumn column = new GridViewColumn();
			Binding bind = new Binding();
			bind.XPath = path;
			bind.Mode = BindingMode.TwoWay;
			bind.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
			column.Header = header;
			column.DisplayMemberBinding = bind;
			grid.Columns.Add(column);
			return column;
		}


		private System.Windows.Forms.Timer tSzinkronizalasStart;
		/// <summary>
		/// One-shot: the timer is stopped at once so the provider is built only once. The columns
		/// are then rebuilt from scratch, which is why Columns.Clear comes before the fixed columns
		/// are added.
		/// </summary>
		private void tSzinkronizalasStart_Tick(object sender, EventArgs e)
		{
			// Felület kirakása a szinkronizálásról
			tSzinkronizalasStart.Stop();
			gMain.Visibility = Visibility.Collapsed;
			gSzinkronizalas.Visibility = Visibility.Visible;
			this.UpdateLayout();

			// Provider létrehozása
			Provider = new LicenceProvider();

			// Felület visszaállítása
			gMain.Visibility = Visibility.Visible;
			gSzinkronizalas.Visibility = Visibility.Collapsed;

			// Felület frissítése
			((XmlDataProvider)this.FindResource("dpLicenceProvider")).Document = Provider.Tabla;
			gvLicenceTable.Columns.Clear();

			// Fix oszlopok létrehozása
			addColumn(gvLicenceTable, "Funkció", "@NEV");
			addColumn(gvLicenceTable, "Felh.db.", "@FELHASZNALHATO_DARABSZAM");

			// Kliensnevek alapján a táblázat bővítése
			XmlNodeList kliensNevek = Provider.Tabla.SelectNodes("TABLA/KLIENS_NEVEK");
			if (kliensNevek.Count > 0)
			{
				// i is the 1-based position of the client column. For i = 2, the check binding's
				// XPath is *[name()='GLOBALIS' or position()=2]/@ERTEK, which matches the row's
				// second child element and also any GLOBALIS child.
				int i = 1;
				foreach(XmlNode node in kliensNevek)
				{
					var column = new GridViewColumn();
					column.Header = node.Attributes["NEV"].Value;
					// Each cell gets its own UILicenceChecker built from this factory. Its
					// IsChecked is bound to ERTEK and its IsChangeable to VALTOZTATHATO of the
					// matched node.
					var factory = new FrameworkElementFactory(typeof(UILicenceChecker));

					var bindCheck = new Binding();
					bindCheck.XPath = "*[name()='GLOBALIS' or position()="+i+"]/@ERTEK";
					bindCheck.Mode = BindingMode.TwoWay;
					bindCheck.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
					bindCheck.Converter = new EldaTo.Xml.XmlBooleanConverter();
					factory.SetBinding(UILicenceChecker.IsCheckedProperty, bindCheck);

					var bindAll = new Binding();
					// No Mode is set, and the property is registered with plain metadata, so this
					// binding only reads VALTOZTATHATO.
					bindAll.XPath = "*[name()='GLOBALIS' or position()=" + i + "]/@VALTOZTATHATO";
					bindAll.Converter = new EldaTo.Xml.XmlBooleanConverter();
					factory.SetBinding(UILicenceChecker.IsChangeableProperty, bindAll);

					factory.SetValue(FrameworkElement.MarginProperty, new Thickness(2));
					
					var template = new System.Windows.DataTemplate();
					template.VisualTree = factory;
					column.CellTemplate = template;
					gvLicenceTable.Columns.Add(column);
					i++;
				}				
			}
		}


		private System.Windows.Forms.Timer tVasarlasStart;
		/// <summary>
		/// Shows the sync panel and leaves Save to the timer tick, so this handler returns before
		/// the save starts.
		/// </summary>
		private void btnVasarlas_Click(object sender, RoutedEventArgs e)
		{
			// Szinkronizálás feltüntetése
			gMain.Visibility = Visibility.Collapsed;
			gSzinkronizalas.Visibility = Visibility.Visible;
			this.UpdateLayout();
			// Timer indítása
			tVasarlasStart.Start();
		}

		/// <summary>
		/// Stops the timer so Save runs once per click. An empty result means success; any other
		/// text is shown as the reason. Document is cleared before being reassigned so the bindings
		/// re-read Tabla even when it is the same document object as before.
		/// </summary>
		private void tVasarlasStart_Tick(object sender, EventArgs e)
		{
			// Timer megállítása
			tVasarlasStart.Stop();

			// Vásárlás végrehajtása
			String result = Provider.Save(NormalizeStringToLength4(tbUsername.Text), NormalizeStringToLength4(pbPassword.Password));

			// Hiba esetén jelzés
			if (result != "")
			{
				MessageBox.Show("Hiba lépett fel az adatok tárolása közben!" + "\r\n" + "\r\n" + "A hiba oka:" + result,
						"VelteRa3 hiba", MessageBoxButton.OK, MessageBoxImage.Error);
			}

			// Felület frissítése
			((XmlDataProvider)this.FindResource("dpLicenceProvider")).Document = null;
			((XmlDataProvider)this.FindResource("dpLicenceProvider")).Document = Provider.Tabla;

			// Szinkronizálás eltüntetése
			gSzinkronizalas.Visibility = Visibility.Collapsed;
			gMain.Visibility = Visibility.Visible;
		}

		/// <summary>
		/// Truncates or pads with underscores to exactly 4 characters: "abcdef" gives "abcd", "ab"
		/// gives "ab__", and "" gives "____".
		/// </summary>
		private String NormalizeStringToLength4(String input)
		{
			String ret=input;
			if (ret.Length > 4) { ret = ret.Remove(4); }
			while(ret.Length<4)
			{
				ret += "_";
			}
			return ret;
		}

    }
}
