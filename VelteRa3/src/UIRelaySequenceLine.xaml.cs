/*
 * Row control for one relay sequence step: the command chosen in cbParancs decides which editor is
 * visible, either the relay panel spRelek or the time slider with its text and unit.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace VelteRa3
{
    /// <summary>
    /// Interaction logic for UIRelaySequenceLine.xaml
    /// </summary>
    public partial class UIRelaySequenceLine : UserControl
    {
        public UIRelaySequenceLine()
        {
            InitializeComponent();
        }

        private void cbParancs_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only string items are handled; any other selection, including null, leaves the
            // current visibility unchanged.
            if (cbParancs.SelectedItem is String)
            {
                var item = cbParancs.SelectedItem as String;

                // "Relé állások" shows only the relay panel, "Várakozás" shows only the time
                // controls.
                switch (item)
                {
                    case "Relé állások":
                        slIdo.Visibility = System.Windows.Visibility.Collapsed;
                        tbIdo.Visibility = System.Windows.Visibility.Collapsed;
                        tbIdoMertekegyseg.Visibility = System.Windows.Visibility.Collapsed;
                        spRelek.Visibility = System.Windows.Visibility.Visible;
                        break;
                    case "Várakozás":
                        spRelek.Visibility = System.Windows.Visibility.Collapsed;
                        slIdo.Visibility = System.Windows.Visibility.Visible;
                        tbIdo.Visibility = System.Windows.Visibility.Visible;
                        tbIdoMertekegyseg.Visibility = System.Windows.Visibility.Visible;
                        break;
                    // Any other command string collapses both editors, so the line shows neither.
                    default:
                        slIdo.Visibility = System.Windows.Visibility.Collapsed;
                        tbIdo.Visibility = System.Windows.Visibility.Collapsed;
                        tbIdoMertekegyseg.Visibility = System.Windows.Visibility.Collapsed;
                        spRelek.Visibility = System.Windows.Visibility.Collapsed;
                        break;
                }
            }
        }
    }
}
