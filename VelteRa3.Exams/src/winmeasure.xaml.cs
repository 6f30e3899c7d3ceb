/*
 * Window whose button raises SaveButtonPressed with itself as sender, so the opener decides what
 * saving means. Nothing happens when no handler is subscribed.
 */
using VelteRa;
using System;
using System.Windows;
using System.Windows.Controls;

namespace VelteRa3.Exams
{
    public partial class WinMeasure : Window
    {
        public event EventHandler SaveButtonPressed;

        public WinMeasure()
        {
            InitializeComponent();
        }

        #region Events

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (SaveButtonPressed!=null) {
                SaveButtonPressed(this, new EventArgs());
            }
        }

        #endregion
    }
}
