/*
 * Edits a vehicle's plate number and make inside the worksheet XML. The make list comes from the
 * dictionary's GYARTMANY/ELEM nodes and feeds the combo box through a data provider resource. On
 * load the stored make code selects its item, and saveGyartmanyKod writes the chosen item's ID
 * back. Plate edits run checkContent, which normalizes the RENDSZAM attribute.
 */
namespace VelteRa3.Exams
{
	using System;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Markup;
	using System.Windows.Input;
	using System.Windows.Threading;
	using System.Xml;
	using EldaTo.Xml;
	using System.Collections.Generic;
	using VelteRa3.Config;

	/// <summary>
	/// Interaction logic for UIVehicleData.xaml
	/// </summary>
	public partial class UIVehicleData : UserControlWithXml
	{
		public List<GyartmanyItem> gySzotar = new List<GyartmanyItem>();

		/// <summary>
		/// When this body runs, the base constructor has already called init, so
		/// InitializeComponent has loaded the resources used below.
		/// </summary>
		public UIVehicleData()
		{
			var gyModel = ConfigProvider.Instance.Szotar.SelectNodes("SZOTAR/GYARTMANY/ELEM");
			foreach (XmlNode gyItem in gyModel)
			{
				// A node without an ID or MEGNEVEZES attribute throws here and aborts
				// construction.
				gySzotar.Add(new GyartmanyItem(gyItem.Attributes["ID"].Value, gyItem.Attributes["MEGNEVEZES"].Value));
			}
			(this.Resources["dpGyartmanySzotar"] as System.Windows.Data.ObjectDataProvider).ObjectInstance = gySzotar;
		}
		#region init functions
		protected override void init()
		{
			this.InitializeComponent();
		}
		
		protected override void checkControls()
		{
			if (!checkEnabled) return;
			checkEnabled = false;

			checkEnabled = true;
		}
		
		protected override void checkContent()
		{
			if (!checkEnabled) return;
			checkEnabled = false;
			try
			{
				string StrNewValue = getNodeValue("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/@RENDSZAM");
				if (StrNewValue != "")
				{
					// Dashes are stripped, then the value is cut to at most seven characters, e.g.
					// "AB-C-12345" becomes "ABC12345", then "ABC1234".
					StrNewValue = StrNewValue.Replace("-", "");
					while (StrNewValue.Length > 7) StrNewValue = StrNewValue.Remove(StrNewValue.Length - 1);
				}
				// The value is written back only if normalizing changed it, and then the caret
				// moves to the end of the text.
				if (StrNewValue != getNodeValue("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/@RENDSZAM"))            
				{
					setNodeValue("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/@RENDSZAM", StrNewValue);
					tbRendszam.SelectionStart = StrNewValue.Length;
				}
			}
			catch { }
			checkEnabled = true;
			return;			
		}
		#endregion
		
		private void UserControlWithXml_Loaded(object sender, RoutedEventArgs e)
		{
			try
			{
				// A missing GYARTMANY_KOD attribute throws and is ignored, so the selection stays
				// unchanged.
				string vGyartmanyKod = XML.SelectSingleNode("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/@GYARTMANY_KOD").Value;
				cbGyartmany.SelectedValue = vGyartmanyKod;
			}
			catch { }
		}		

		public void saveGyartmanyKod()
		{
			try
			{
				XmlNode vElem = null;
				foreach (XmlNode gyItem in ConfigProvider.Instance.Szotar.SelectNodes("SZOTAR/GYARTMANY/ELEM"))
				{
					// The match is by display text, so the first entry with that name wins; if
					// nothing matches, vElem stays null, the next line throws, and the stored code
					// stays unchanged.
					if (gyItem.Attributes["MEGNEVEZES"]?.Value == cbGyartmany.Text) { vElem = gyItem; break; }
				}
				string vKod = vElem.Attributes["ID"].Value;
				XML.SelectSingleNode("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU/@GYARTMANY_KOD").Value = vKod;
			}
			catch { }
		}

		private void tbRendszam_TextChanged(object sender, TextChangedEventArgs e)
		{
			// XMLchanged runs first and refreshes the snapshot even when checks are disabled.
			if (XMLchanged() && checkEnabled)
			{
				checkControls();
				checkContent();
			}
		}

		private void cbGyartmany_KeyDown(object sender, KeyEventArgs e)
		{
			if(cbGyartmany.IsDropDownOpen == false)
			{
				cbGyartmany.IsDropDownOpen = true;
			}
		}
	}

	public class GyartmanyItem
	{
		public GyartmanyItem()
		{
		}
		
		public GyartmanyItem(string kod, string nev)
		{
			Kod = kod;
			Nev = nev;
		}
		
		public string Kod { get; set; } = null;
		public string Nev { get; set; } = null;
	}
}
