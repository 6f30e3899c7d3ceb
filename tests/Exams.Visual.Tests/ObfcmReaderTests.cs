/*
 * Runs ObfcmExam.Reader against a device simulator on a serial port and checks the protocol, VIN
 * and lifetime counters it reports. The reader finishes asynchronously: MeasureEnded hands over
 * the result and sets an event that the test waits on for up to 20 seconds.
 */
using System;
using System.Threading;
using EldaTo.Devices;
using VelteRa.Exams;
using Devices.Tests;
using Xunit;

namespace Exams.Visual.Tests
{
    public class ObfcmReaderTests
    {
        /// <summary>
        /// The OBFCM read-out as ObfcmExam starts it, against stubs/DeviceSimulators/texarc3.py:
        /// VIN from 09 02, the lifetime counters from 09 17/1A/1B/1C.
        /// </summary>
        [Fact]
        public void TexaReaderReadsVinAndCounters()
        {
            using var sim = new Simulator("texarc3.py");
            var reader = new ObfcmExam.Reader();
            var ended = new ManualResetEventSlim();
            ObfcmExam.ResultEventArgs result = null;
            // The handler stores the result before calling Set, so result is filled once Wait
            // returns true.
            reader.MeasureEnded += (s, e) => { result = e; ended.Set(); };

            reader.Start(ObfcmType.TexaRc3, sim.Port, 9600);

            Assert.True(ended.Wait(20000));
            Assert.Equal("ISO 15765 - CAN", reader.Protocol);
            Assert.Equal("WVWZZZ1KZ8W123456", result.Result.VIN);
            // Counters are compared rounded to six decimal places, so tiny floating-point
            // differences from scaling still pass.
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
    }
}
