using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using System.ServiceModel;
using System.Threading;
using EldaTo.DataBase;
using EldaTo.Hardware.HardwareKey;
using EldaTo.Log;
using VelteRa3.Utility;
using VelteRa3Host;
using Xunit;

namespace Host.Tests
{
    /// <summary>
    /// What the host needs, started once for all host tests: the BaseX server (database/start-basex.sh),
    /// the SOAP stand-in on 127.0.0.1:18090 with a fresh copy of its data, an X display for the
    /// WinForms timer of UpdateModule (Xvfb when none is set), the log, and the DatabaseHost settings
    /// frmMain makes.
    /// </summary>
    public class HostFixture : IDisposable
    {
        public readonly string StandInState = Path.Combine(Path.GetTempPath(), "host-tests-soap-" + Guid.NewGuid().ToString("N"));
        Process standIn, xvfb;

        public HostFixture()
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "database", "start-basex.sh")))
                root = Path.GetDirectoryName(root);
            new DataBase.Tests.BaseXServer();

            standIn = Process.Start(new ProcessStartInfo("python3", string.Format("\"{0}\" --port 18090 --state \"{1}\"",
                Path.Combine(root, "stubs", "SoapStandIn", "soap_standin.py"), StandInState)) { UseShellExecute = false, RedirectStandardOutput = true });
            standIn.StandardOutput.ReadLine();

            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY")))
            {
                xvfb = Process.Start(new ProcessStartInfo("Xvfb", "-displayfd 1 -nolisten tcp") { UseShellExecute = false, RedirectStandardOutput = true });
                Environment.SetEnvironmentVariable("DISPLAY", ":" + xvfb.StandardOutput.ReadLine());
            }

            System.Web.Util.HttpEncoder.Current = new System.Web.Util.HttpEncoder();
            CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("hu-HU");
            Log.Start(Path.Combine(root, "tests", "Host.Tests", "bin"));
            DatabaseHost.DatabaseAddress = new VelteRa3Host.DatabaseConnection() { DataSource = "127.0.0.1", Database = "AT3DB" };
            DatabaseHost.AT2DatabaseAddress = new VelteRa3Host.DatabaseConnection() { DataSource = "", Database = "" };
            DatabaseHost.hardwarekey = new HardwareKeyHasp(null);
            // Mono finds a configured client contract by scanning the loaded assemblies; one that refers
            // to WPF throws once and is skipped afterwards, so the first lookups are made here.
            for (int i = 0; i < 20; i++)
            {
                try
                {
                    new VelteRa3Host.BRIVOTOLicenseGateway.LicenseSoapClient().Abort();
                    break;
                }
                catch (ReflectionTypeLoadException)
                {
                }
            }
            // The tray file goes beside the executable, which is the test runner here.
            typeof(DatabaseHost).GetField("WSLFileName", BindingFlags.Static | BindingFlags.NonPublic)
                .SetValue(null, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "host-tests.wsl"));
        }

        public static IBaseX Db()
        {
            return AT3DB_Access.OpenAT3DB("127.0.0.1");
        }

        /// <summary>The binding of the VelteRa3 clients, without the reliable session Mono lacks.</summary>
        public static NetTcpBinding Binding()
        {
            NetTcpBinding binding = new NetTcpBinding();
            binding.Security.Mode = SecurityMode.None;
            binding.SendTimeout = binding.ReceiveTimeout = TimeSpan.FromSeconds(70);
            binding.MaxReceivedMessageSize = 999999;
            return binding;
        }

        /// <summary>Waits up to 20 s for the condition, which the host's threads make true.</summary>
        public static bool WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 80 && !condition(); i++)
                Thread.Sleep(250);
            return condition();
        }

        public void Dispose()
        {
            Log.Stop();
            standIn.Kill();
            if (xvfb != null)
                xvfb.Kill();
            Directory.Delete(StandInState, true);
        }
    }

    [CollectionDefinition("Host")]
    public class HostCollection : ICollectionFixture<HostFixture>
    {
    }
}
