/*
 * UIRemoteControllerData lets the user pick one of three receiver modes for the XmlElement in its
 * DataContext. It writes the choice into that element's HARMADIK_GENERACIOS and SZERVER_FUT ERTEK
 * attributes. DataContextChanged reads those attributes to select the starting mode. Each button
 * click or auto-port toggle goes through selectRemote, which highlights the chosen button and
 * shows only the panels that mode uses.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Xml;

namespace VelteRa3
{
    public partial class UIRemoteControllerData : System.Windows.Controls.UserControl
    {
		private Brush buttonFill;
		private Brush selectedFill = new SolidColorBrush(Colors.Wheat);

		private XmlElement remoteNode;
		private List<System.Windows.Controls.Button> btns = new List<System.Windows.Controls.Button>();
		

        public UIRemoteControllerData()
        {
            InitializeComponent();
			// The default button background is kept so unselected buttons can be restored to it.
			// btn0, btn1 and btn3 become indices 0, 1 and 2 in btns.
			this.buttonFill = btn0.Background;
			btns.Add(btn0);
			btns.Add(btn1);
			btns.Add(btn3);
        }

		private void btn_Click(object sender, RoutedEventArgs e)
		{
			// A sender not in btns gives -1, which matches no button and no mode: every button
			// gets the default fill and nothing is written.
			selectRemote(btns.IndexOf((System.Windows.Controls.Button)sender));
		}

		/// <summary>
		/// Writes into remoteNode, so DataContextChanged must have set it first.
		/// </summary>
		private void selectRemote(int index)
		{
			foreach (System.Windows.Controls.Button b in btns)
			{
				if (btns.IndexOf(b) == index) { b.Background = this.selectedFill; }
				else { b.Background = this.buttonFill; }
			}

			if (index == 0) // V1.3 vevő
			{
				remoteNode.SelectSingleNode("HARMADIK_GENERACIOS/@ERTEK").Value = "false";
				remoteNode.SelectSingleNode("SZERVER_FUT/@ERTEK").Value = "false";
				gServerName.Visibility = Visibility.Collapsed;
				gServerPort.Visibility = Visibility.Collapsed;
				cbSlipButton.Visibility = Visibility.Collapsed;
				stp3gen.Visibility = Visibility.Collapsed;
			}
			if (index == 1) // async szerver
			{
				remoteNode.SelectSingleNode("HARMADIK_GENERACIOS/@ERTEK").Value = "false";
				remoteNode.SelectSingleNode("SZERVER_FUT/@ERTEK").Value = "true";
				gServerName.Visibility = Visibility.Visible;
				gServerPort.Visibility = Visibility.Visible;
				cbSlipButton.Visibility = Visibility.Collapsed;
				stp3gen.Visibility = Visibility.Collapsed;
			}
			if (index == 2) // harmadik generációs vevő
			{
				remoteNode.SelectSingleNode("HARMADIK_GENERACIOS/@ERTEK").Value = "true";
				remoteNode.SelectSingleNode("SZERVER_FUT/@ERTEK").Value = "false";
				gServerName.Visibility = Visibility.Collapsed;
				gServerPort.Visibility = Visibility.Collapsed;
				cbSlipButton.Visibility = Visibility.Visible;
				stp3gen.Visibility = Visibility.Visible;
				// The check ignores case, so a value such as "COM3" or "com3" means a fixed port
				// shown for editing; anything else means automatic.
				if (remoteNode.SelectSingleNode("COM_PORT/@ERTEK").Value.ToLower().StartsWith("com"))
				{
					cbAutoPort.IsChecked = false;
					stpComPort.Visibility = Visibility.Visible;
				}
				else
				{
					cbAutoPort.IsChecked = true;
					stpComPort.Visibility = Visibility.Collapsed;
				}
			}
		}

		private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (this.DataContext == null) { return; }
			remoteNode = (XmlElement)this.DataContext;
			// HARMADIK_GENERACIOS takes priority over SZERVER_FUT when both are true; if neither
			// is true, mode 0 is selected.
			if (remoteNode.SelectSingleNode("HARMADIK_GENERACIOS/@ERTEK").Value.ToLower() == "true")
			{
				selectRemote(2);
			}
			else if (remoteNode.SelectSingleNode("SZERVER_FUT/@ERTEK").Value.ToLower() == "true")
			{
				selectRemote(1);
			}
			else
			{
				selectRemote(0);
			}
		}

		/// <summary>
		/// Writes "Auto" or "COM1", then reruns selectRemote(2) so the COM_PORT check sets the
		/// checkbox and port panel to match the new value.
		/// </summary>
		private void cbAutoPort_Click(object sender, RoutedEventArgs e)
		{
			if (cbAutoPort.IsChecked.Value)
			{
				remoteNode.SelectSingleNode("COM_PORT/@ERTEK").Value = "Auto";
			}
			else
			{
				remoteNode.SelectSingleNode("COM_PORT/@ERTEK").Value = "COM1";
			}
			selectRemote(2);
		}
	}
}
