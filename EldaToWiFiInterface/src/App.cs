/*
 * Starts a WPF application: Main creates the App, InitializeComponent hooks the dispatcher's
 * unhandled-exception event and sets WinMain.xaml as the startup window, and Run starts the
 * message loop. Unhandled UI-thread exceptions are formatted into a text report and sent through
 * WinMain.UdpLog.
 */
using System;
using System.Windows;
using System.Windows.Threading;

namespace EldaToWiFiInterface
{
    public class App : System.Windows.Application
    {
        public static int TickCount
        {
            get
            {
                // Masking the sign bit keeps the value non-negative after Environment.TickCount
                // wraps past int.MaxValue; for example int.MinValue becomes 0.
                return Environment.TickCount & int.MaxValue;
            }
        }
        private void Application_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            string message = "!!!!!!!!!!!!!!!!!!!!!!!!\r\n";
            message += "Application level exception on " + DateTime.Now.ToString() + "\r\n";
            message += "Message:\r\n" + e.Exception.Message + "\r\n";
            message += "Source:\r\n" + e.Exception.Source + "\r\n";
            message += "Call stack:\r\n" + e.Exception.StackTrace + "\r\n";
            // Handled is left unset, so WPF still treats the exception as unhandled after it is
            // logged.
            WinMain.UdpLog(message, "EldaTo|WiFi pressure|Error|Exception");
        }
        #region Main
        /// <summary>
        /// Application Entry Point.
        /// </summary>
        [global::System.STAThreadAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public static void Main()
        {
            EldaToWiFiInterface.App app = new EldaToWiFiInterface.App();
            // Must precede Run so the handler and StartupUri are in place before the first window
            // loads.
            app.InitializeComponent();
            app.Run();
        }
        #endregion
        #region Component Initialization
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            this.DispatcherUnhandledException += new System.Windows.Threading.DispatcherUnhandledExceptionEventHandler(this.Application_DispatcherUnhandledException);
            this.StartupUri = new System.Uri("WinMain.xaml", System.UriKind.Relative);
        }
        #endregion
    }
}
