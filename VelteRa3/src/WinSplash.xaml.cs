using System;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using EldaTo.Hardware;
using EldaTo.Log;
using VelteRa3.Config;
using VelteRa3.Utility;

namespace VelteRa3
{
    /// <summary>
    /// The start window: finds the host, loads the config, logs the user in, shows the version
    /// acceptance when a newer build runs, then opens the main window.
    /// </summary>
    public partial class WinSplash : Window
    {
        public WinSplash()
        {
            InitializeComponent();
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            FingerPrintOfPC fingerPrint = new FingerPrintOfPC();

            tbAllapot.Text = "Kiszolgáló keresése...";
            SearchHost search = new SearchHost(SynchronizationContext.Current);
            search.FindHosts(fingerPrint.Hashstring, App.IniFile.GetString("beallitasok", "ProductLicense", ""), 2000);
            if (search.AllHost.Count == 0)
            {
                Log.Add("[No host found.]");
                new WinFindHostFailed().ShowDialog();
                Application.Current.Shutdown();
                return;
            }
            if (search.AllHost.Count == 1)
                wcfBase.HostIP = search.AllHost[0];
            else if (new WinChooseHost(search.AllHost).ShowDialog() != true)
            {
                Application.Current.Shutdown();
                return;
            }
            Log.Add("[Host: {0}.]", wcfBase.HostIP);

            tbAllapot.Text = "Beállítások betöltése...";
            try
            {
                ConfigProvider.Initialize(fingerPrint);
            }
            catch
            {
                // ConfigProvider has already told the user why the program cannot start.
                Application.Current.Shutdown();
                return;
            }
            // The workstation check may have asked for shutdown while the config was loading; the
            // shutdown is dispatched before this lower-priority step, which then never runs.
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(LoginAndStart));
        }

        private void LoginAndStart()
        {
            tbAllapot.Text = "Bejelentkezés...";
            UserManager.Initialize();
            UserManager.Instance.ShowLoginWindow = WinSelectUser.ShowDialog;
            UserManager.Instance.ShowChangeUserWindow = WinSelectUser.ShowDialog;
            UserManager.Instance.Login();
            if (!UserManager.Instance.ActiveUser.IsValid)
            {
                Application.Current.Shutdown();
                return;
            }

            int lastAccepted = App.IniFile.GetInt32("beallitasok", "LastAcceptedVersion", 0);
            if (lastAccepted < new Version(System.Windows.Forms.Application.ProductVersion).Build
                && new WinVersionInfo(lastAccepted).ShowDialog() != true)
            {
                Application.Current.Shutdown();
                return;
            }

            tbAllapot.Text = "Munkalapok betöltése...";
            WinMain main = new WinMain();
            App.MainWindow = main;
            Application.Current.MainWindow = main;
            main.Show();
            Close();
        }
    }
}
