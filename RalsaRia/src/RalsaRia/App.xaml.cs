using System;
using System.Windows;
using System.Windows.Controls;
using System.Reflection;
using System.IO;

namespace RalsaRia
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public class App : Application
    {
        public static int TickCount
        {
            get { return Environment.TickCount & Int32.MaxValue; }
        }

        void Application_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            String logPath;
            logPath=System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            String exeName = System.IO.Path.GetFileNameWithoutExtension(Assembly.GetExecutingAssembly().Location);
            logPath = logPath + @"\driver." + exeName + ".log.txt";
            String entry;
            entry = "!!!!!!!!!!!!!!!!!!!!!!!!\r\n";
            entry = entry + "Application level exception on " + DateTime.Now.ToString() + "\r\n";
            entry = entry + "Message:\r\n" + e.Exception.Message + "\r\n";
            entry = entry + "Source:\r\n" + e.Exception.Source + "\r\n";
            entry = entry + "Call stack:\r\n" + e.Exception.StackTrace + "\r\n";

            System.IO.File.AppendAllText(logPath,entry + "\r\n");
        }

        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            
            this.DispatcherUnhandledException += new System.Windows.Threading.DispatcherUnhandledExceptionEventHandler(Application_DispatcherUnhandledException);

            this.StartupUri = new System.Uri("WinMain.xaml", System.UriKind.Relative);
        }

        /// <summary>
        /// Application Entry Point.
        /// </summary>
        [System.STAThreadAttribute()]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public static void Main()
        {
            RalsaRia.App app = new RalsaRia.App();
            app.InitializeComponent();
            app.Run();
        }
    }
}
