// Stand-in for the EldaToManager service-manager program: a short example host that loads one plug-in, starts and stops its services.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace EldaToManager
{
    static class Program
    {
        /// <summary>
        /// EldaToManager.exe path/to/VelteRa3Host.exe: starts every IEldaToService of the plug-in,
        /// lists them with their status, and stops them when the window is closed.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            string plugin = Path.GetFullPath(args.Length > 0 ? args[0] : "VelteRa3Host.exe");
            // The plug-in runs in a domain of its own, with its own settings (database address,
            // service endpoints).
            if (AppDomain.CurrentDomain.FriendlyName != plugin)
            {
                AppDomainSetup setup = new AppDomainSetup() { ApplicationBase = Path.GetDirectoryName(plugin), ConfigurationFile = plugin + ".config" };
                AppDomain.CreateDomain(plugin, null, setup).ExecuteAssembly(typeof(Program).Assembly.Location, new string[] { plugin });
                return;
            }
            List<IEldaToService> services = new List<IEldaToService>();
            foreach (Type type in Assembly.LoadFrom(plugin).GetTypes())
                if (typeof(IEldaToService).IsAssignableFrom(type) && !type.IsAbstract)
                    services.Add((IEldaToService)Activator.CreateInstance(type));

            Form form = new Form { Text = "EldaToManager", ClientSize = new Size(360, 120) };
            ListBox list = new ListBox { Dock = DockStyle.Fill };
            form.Controls.Add(list);
            Timer timer = new Timer { Interval = 1000 };
            timer.Tick += delegate
            {
                list.Items.Clear();
                foreach (IEldaToService service in services)
                    list.Items.Add(service.Name + " – " + service.Description + " – " + service.Status);
            };
            form.Load += delegate
            {
                foreach (IEldaToService service in services)
                    service.Start();
                timer.Start();
            };
            form.FormClosing += delegate
            {
                timer.Stop();
                foreach (IEldaToService service in services)
                    if (service.IsRunning)
                        service.Stop();
            };
            Application.Run(form);
        }
    }
}
