using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Ports;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using EldaTo.Hardware.Drivers;

namespace Devices.Tests
{
    /// <summary>
    /// A device simulator of stubs/DeviceSimulators on its own pseudo-terminal; Port is the name to
    /// give the driver, Received the commands the simulator got.
    /// </summary>
    sealed class Simulator : IDisposable
    {
        public readonly string Port;
        public readonly ConcurrentQueue<string> Received = new ConcurrentQueue<string>();
        readonly Process process;
        readonly string tmp;

        static Simulator()
        {
            // The drivers parse the config's decimals as the lane's Hungarian culture does.
            CultureInfo.DefaultThreadCurrentCulture = Thread.CurrentThread.CurrentCulture = new CultureInfo("hu-HU");
        }

        public Simulator(string script, string port = null)
        {
            if (!(Environment.GetEnvironmentVariable("LD_PRELOAD") ?? "").Contains("libptyshim"))
                throw new InvalidOperationException("Mono's SerialPort needs LD_PRELOAD=stubs/ptyshim/bin/libptyshim.so (make -C stubs/ptyshim) for pseudo-terminals.");
            string dir = Path.GetDirectoryName(typeof(Simulator).Assembly.Location);
            while (!Directory.Exists(Path.Combine(dir, "stubs", "DeviceSimulators")))
                dir = Path.GetDirectoryName(dir);
            tmp = Path.Combine(Path.GetTempPath(), "devsim-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(tmp);
            Port = port ?? Path.Combine(tmp, "COM3");
            process = Process.Start(new ProcessStartInfo("python3", $"\"{Path.Combine(dir, "stubs", "DeviceSimulators", script)}\" \"{Port}\"")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            });
            var ready = new ManualResetEventSlim();
            // Read on a thread of its own: Mono's asynchronous read would hold a pool thread, which
            // the drivers' timers need (a probe that sleeps on one must not stop the others).
            new Thread(() =>
            {
                string line;
                while ((line = process.StandardOutput.ReadLine()) != null)
                {
                    if (line.StartsWith("READY")) ready.Set();
                    if (line.StartsWith("RX ")) Received.Enqueue(line.Substring(3));
                }
            }) { IsBackground = true }.Start();
            // Mono starts a Windows Forms timer only on a thread that has a message queue, as
            // the program's UI thread has: give the test's thread its queue now.
            Application.DoEvents();
            if (!ready.Wait(10000))
                throw new TimeoutException(script + " did not start.");
        }

        /// <summary>Changes the simulated readings, e.g. "brake_l=800".</summary>
        public void Set(string settings) => process.StandardInput.WriteLine("set " + settings);

        public void Dispose()
        {
            process.StandardInput.Close();
            if (!process.WaitForExit(3000)) process.Kill();
            try { Directory.Delete(tmp, true); } catch { }
        }

        /// <summary>
        /// Mono never raises SerialPort.DataReceived: this calls the driver's own handler whenever
        /// bytes are waiting, as .NET's event thread would.
        /// </summary>
        public static CancellationTokenSource Pump(SerialDriver driver)
        {
            var port = (SerialPort)typeof(SerialDriver).GetField("Port", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(driver);
            var handler = typeof(SerialDriver).GetMethod("Port_DataReceived", BindingFlags.NonPublic | BindingFlags.Instance);
            var stop = new CancellationTokenSource();
            new Thread(() =>
            {
                while (!stop.IsCancellationRequested)
                {
                    try
                    {
                        if (port.IsOpen && port.BytesToRead > 0) handler.Invoke(driver, new object[] { null, null });
                    }
                    catch { }
                    Thread.Sleep(2);
                }
            }) { IsBackground = true }.Start();
            return stop;
        }

        /// <summary>Waits without holding a pool thread (the drivers' own timers and reads run on the pool).</summary>
        public static async Task<bool> Until(Func<bool> condition, int timeoutMs = 5000)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > timeoutMs) return false;
                await Task.Delay(5);
            }
            return true;
        }

        /// <summary>Runs this thread's Windows Forms messages (the drivers' timers) until the condition holds.</summary>
        public static bool WaitUntil(Func<bool> condition, int timeoutMs = 5000)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > timeoutMs) return false;
                Application.DoEvents();
                Thread.Sleep(5);
            }
            return true;
        }
    }
}
