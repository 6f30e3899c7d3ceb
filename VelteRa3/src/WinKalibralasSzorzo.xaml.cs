/*
 * Confirmation dialog whose OK and cancel buttons store a WinForms DialogResult in the public
 * result field and close the window; the caller reads result after the window closes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

using EldaTo.Hardware;
using EldaTo.Hardware.Drivers;

using EldaTo.Toolbox;
using System.Windows.Forms;

namespace VelteRa3
{
    public partial class WinKalibralasSzorzo : System.Windows.Window
    {
        /// <summary>
        /// Stays Cancel if the window is closed without either button.
        /// </summary>
        public DialogResult result = System.Windows.Forms.DialogResult.Cancel;

        public WinKalibralasSzorzo()
        {
            InitializeComponent();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            result = System.Windows.Forms.DialogResult.OK;

            Close();
        }

        private void btnMegsem_Click(object sender, RoutedEventArgs e)
        {
            result = System.Windows.Forms.DialogResult.Cancel;

            Close();
        }
    }
}
