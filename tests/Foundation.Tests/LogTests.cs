/*
 * Starts the log in a temporary folder, writes entries with several labels plus one UDP datagram,
 * and reads back the public and debug files. The files are written on other threads, so
 * WaitForLines polls them until enough lines appear.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using EldaTo.Log;
using Newtonsoft.Json;
using Xunit;

namespace Foundation.Tests
{
    public class LogTests
    {
        static string[] WaitForLines(string path, Func<string[], bool> done)
        {
            // Polls up to 100 times at 50 ms, about five seconds, then returns whatever the file
            // holds, or an empty array, so the asserts that follow report the shortfall.
            for (int i = 0; i < 100; i++)
            {
                if (File.Exists(path))
                {
                    var lines = File.ReadAllLines(path);
                    if (done(lines)) return lines;
                }
                Thread.Sleep(50);
            }
            return File.Exists(path) ? File.ReadAllLines(path) : new string[0];
        }

        [Fact]
        public void StartedLogWritesPublicAndDebugFilesAndTakesUdpDatagrams()
        {
            var folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Log.Start(folder);
            try
            {
                // The test expects {0} to be filled with Fék and the brackets to be dropped,
                // giving the message 'Mérés indul: Fék'.
                Log.Add("[Mérés indul: {0}]", "Fék", LogLabel.Information);
                Log.Add("only for the debug file", LogLabel.Debug);
                Log.Add(new InvalidOperationException("broken"), LogLabel.Device);
                Assert.True(Log.EnableUdpLogReceiver());
                using (var udp = new UdpClient())
                {
                    var json = JsonConvert.SerializeObject(new LogEntry(DateTime.Now, new[] { "UDP" }, "[WiFi message]"));
                    // The receiver expects the JSON entry prefixed with 'text', arriving on local
                    // port 10257.
                    var datagram = Encoding.ASCII.GetBytes("text" + json);
                    udp.Send(datagram, datagram.Length, "127.0.0.1", 10257);
                }

                var publicPath = Path.Combine(folder, "1-public.log.txt");
                var publicLines = WaitForLines(publicPath, l => l.Length >= 2);
                // Only the information entry and the UDP entry reach the public file; the debug
                // and device entries don't.
                Assert.Equal(2, publicLines.Length);
                var first = JsonConvert.DeserializeObject<LogEntry>(publicLines[0]);
                Assert.Equal("Mérés indul: Fék", first.Message);
                Assert.Contains("Information", first.Labels);
                Assert.Contains("WiFi message", publicLines[1]);

                var debugLines = WaitForLines(Path.Combine(folder, "2-debug.log.txt"), l => l.Length >= 4);
                Assert.Equal(4, debugLines.Length);
                // Four lines reach the debug file, yet none of them contains the debug message
                // text or the exception message.
                Assert.DoesNotContain(debugLines, l => l.Contains("debug file") || l.Contains("broken"));
            }
            finally
            {
                Log.Stop();
            }
        }
    }
}
