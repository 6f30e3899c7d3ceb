/*
 * A window shown by ProgressWheel. Pressing Escape sets abortMethod, which the ProgressWheel timer
 * polls on each tick.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace VelteRa3
{
    /// <summary>
    /// Interaction logic for WinProgressWheel.xaml
    /// </summary>
    public partial class WinProgressWheel : Window
    {
        /// <summary>
        /// Nothing here clears this flag; each wheel builds a new window, which starts at false.
        /// </summary>
        internal bool abortMethod = false;

        // Constructor
        internal WinProgressWheel()
        {
            this.InitializeComponent();
        }

        // Event handlers

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                abortMethod = true;
            }
        }
    }
}
