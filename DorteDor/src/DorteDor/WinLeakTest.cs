/*
 * Shows one shared status window at a time for the leak-test steps and for free-form messages,
 * each time replacing whatever window is already open. Every public entry point runs its work
 * through the application dispatcher, so callers on any thread can use it. The seal-probe prompt
 * stays open until closed explicitly, while the success notice closes after 4 s and a message
 * after 10 s via a timer. CloseWhenPossible leaves a timed window to its timer and closes an
 * untimed one at once.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Threading;
using System.Timers;

namespace DorteDor
{
    /// <summary>
    /// Interaction logic for WinLeakTest.xaml
    /// </summary>
    public partial class WinLeakTest : Window
    {
        /// <summary>
        /// The currently open window, or null; every method reads and replaces this single shared
        /// reference.
        /// </summary>
        public static WinLeakTest insta = null;

        /// <summary>
        /// Starts disabled; only the success and message variants start it, so its Enabled flag
        /// tells CloseWhenPossible whether a timed close is pending.
        /// </summary>
        private System.Timers.Timer closeTimer = new System.Timers.Timer(4000);

        public WinLeakTest()
        {
            InitializeComponent();
            closeTimer.Elapsed += closeTimer_Elapsed;
        }

        public static void LeakTestSealProbe()
        {
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                // Called from the dispatcher thread, the nested Invoke runs synchronously, so the
                // old window is closed and insta cleared before the new one is assigned.
                if (insta != null) CloseImmediately();
                insta = new WinLeakTest();
                insta.brdMain.BorderBrush = new SolidColorBrush(Colors.Red);
                insta.tblMain.FontSize = 60;
                insta.tblMain.Text = "SZIVÁRGÁS-TESZT\r\nKÖVETKEZIK!\r\n\r\nFOGJA BE A\r\nSZONDACSÖVET!";
                try
                {
                    // No timer is started here, so this prompt stays until CloseImmediately,
                    // CloseWhenPossible or Escape closes it.
                    insta.Show();
                }
                catch { }
            }));
        }

        public static void LeakTestSuccessful()
        {
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                if (insta != null) CloseImmediately();
                insta = new WinLeakTest();
                insta.brdMain.BorderBrush = new SolidColorBrush(Colors.Green);
                insta.tblMain.FontSize = 60;
                insta.tblMain.Text = "SZIVÁRGÁS-TESZT\r\nBEFEJEZŐDÖTT!\r\n\r\nENGEDJE EL A\r\nSZONDACSÖVET!";
                try
                {
                    insta.Show();
                }
                catch { }
                // The interval is set on each use because the window instance is new but callers
                // share the same code path; here the notice closes after 4000 ms.
                insta.closeTimer.Interval = 4000;
                insta.closeTimer.Start();
            }));
        }

        public static void ShowMessage(string message)
        {
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                if (insta != null) CloseImmediately();
                insta = new WinLeakTest();
                insta.brdMain.BorderBrush = new SolidColorBrush(Colors.SteelBlue);
                insta.tblMain.FontSize = 30;
                insta.tblMain.Text = message;
                try 
                {  
                    insta.Show(); 
                }
                catch { }
                // Messages stay longer, closing after 10000 ms.
                insta.closeTimer.Interval = 10000;
                insta.closeTimer.Start();
            }));
        }

        public static void CloseImmediately() 
        {
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                if (insta == null) return;
                insta.closeTimer.Stop();
                try
                {
                    insta.Close();
                }
                catch { }
                insta = null;
            }));
        }

        public static void CloseWhenPossible()
        {
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                if (insta == null) return;
                // A running timer means a timed close is already scheduled, so nothing is done and
                // the window keeps its full display time.
                if (insta.closeTimer.Enabled) 
                {  
                }
                else
                {
                    try
                    {
                        insta.Close();
                    }
                    catch { }
                    insta = null;
                }
            }));
        }

        /// <summary>
        /// Elapsed is raised on a thread-pool thread, so closing goes through CloseImmediately,
        /// which marshals onto the dispatcher.
        /// </summary>
        private void closeTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            insta.closeTimer.Stop();
            CloseImmediately();
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape) CloseImmediately();
        }
    }
}
