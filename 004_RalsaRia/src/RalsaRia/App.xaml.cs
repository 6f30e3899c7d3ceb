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
            String sss;
            sss=System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            String sssss = System.IO.Path.GetFileNameWithoutExtension(Assembly.GetExecutingAssembly().Location);
            sss = sss + @"\driver." + sssss + ".log.txt";
            String sss1;
            sss1 = "!!!!!!!!!!!!!!!!!!!!!!!!\r\n";
            sss1 = sss1 + "Application level exception on " + DateTime.Now.ToString() + "\r\n";
            sss1 = sss1 + "Message:\r\n" + e.Exception.Message + "\r\n";
            sss1 = sss1 + "Source:\r\n" + e.Exception.Source + "\r\n";
            sss1 = sss1 + "Call stack:\r\n" + e.Exception.StackTrace + "\r\n";

            System.IO.File.AppendAllText(sss,sss1 + "\r\n");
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
