using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using EldaTo.Devices;
using VelteRa.Exams;
using Xunit;

namespace Exams.Visual.Tests
{
    public class ObfcmReaderTests
    {
        /// <summary>
        /// The OBFCM read-out as ObfcmExam starts it, against stubs/ObdReaderSimulator/texarc3.py:
        /// VIN from 09 02, the lifetime counters from 09 17/1A/1B/1C.
        /// </summary>
        [Fact]
        public void TexaReaderReadsVinAndCounters()
        {
            Assert.Contains("libptyshim", Environment.GetEnvironmentVariable("LD_PRELOAD") ?? "");
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(dir, "stubs", "ObdReaderSimulator")))
                dir = Path.GetDirectoryName(dir);
            string port = Path.Combine(Path.GetTempPath(), "obdsim-" + Guid.NewGuid().ToString("N"));
            var sim = Process.Start(new ProcessStartInfo("python3", $"\"{Path.Combine(dir, "stubs", "ObdReaderSimulator", "texarc3.py")}\" \"{port}\"")
            {
                UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true,
            });
            try
            {
                Assert.StartsWith("READY", sim.StandardOutput.ReadLine());
                var reader = new ObfcmExam.Reader();
                var ended = new ManualResetEventSlim();
                ObfcmExam.ResultEventArgs result = null;
                reader.MeasureEnded += (s, e) => { result = e; ended.Set(); };

                reader.Start(ObfcmType.TexaRc3, port, 9600);

                Assert.True(ended.Wait(20000));
                Assert.Equal("ISO 15765 - CAN", reader.Protocol);
                Assert.Equal("WVWZZZ1KZ8W123456", result.Result.VIN);
                Assert.Equal(123456.7, result.Result.KmSum, 6);
                Assert.Equal(9876.54, result.Result.LiterSum, 6);
                Assert.Equal(1500.2, result.Result.KmDischargeEngineOff, 6);
                Assert.Equal(2300.4, result.Result.KmDischargeEngineOn, 6);
                Assert.Equal(4100.8, result.Result.KmCharge, 6);
                Assert.Equal(85.25, result.Result.LiterDischarge, 6);
                Assert.Equal(310.75, result.Result.LiterCharge, 6);
                Assert.Equal(812.3, result.Result.KWhSum, 6);
                reader.Dispose();
            }
            finally
            {
                sim.StandardInput.Close();
                if (!sim.WaitForExit(3000)) sim.Kill();
            }
        }
    }
}
