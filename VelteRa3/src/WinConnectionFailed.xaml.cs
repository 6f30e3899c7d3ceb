/*
 * A window that checks once a second, on the UI thread through a Windows Forms timer, whether the
 * shared wcfdatabase connection reports IsConnected. When it does, the timer stops and the window
 * closes itself. Until then every close attempt is cancelled, and the button exits the whole
 * application instead.
 */
using System;
using System.Windows;
using System.Windows.Forms;
using EldaTo.Log;

namespace VelteRa3
{
    /// <summary>
    /// Interaction logic for WinConnectionFailed.xaml
    /// </summary>
    
    public partial class WinConnectionFailed : Window
    {
        Timer timer;
        public bool ConnectionIsOK;
        public WinConnectionFailed()
        {
            Log.ToFile("WinConnectionFailed.Constructor start");
            InitializeComponent();
            
            timer = new Timer();
            timer.Interval = 1000;
            timer.Tick += new EventHandler(timer_Tick);
            timer.Start();
            Log.ToFile("WinConnectionFailed.Constructor end");
        }
        void timer_Tick(object sender, EventArgs e)
        {
            if (Config.ConfigProvider.Instance.wcfdatabase.IsConnected)
            {
                timer.Stop();
                // Must be set before Close, because Window_Closing cancels every close while this
                // is false.
                ConnectionIsOK = true;
                this.Close();
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (!ConnectionIsOK)
            {
                e.Cancel = true;
            }
        }

        private void button1_Click(object sender, RoutedEventArgs e)
        {

            System.Windows.Application.Current.Shutdown();
        }
    }
}
