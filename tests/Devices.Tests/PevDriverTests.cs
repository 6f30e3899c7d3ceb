/*
 * Runs each PEV driver (brake, suspension, weight and track tester) against a Python simulator on
 * a pseudo-terminal, configured from an inline XML element. Each test starts a Simulator, builds
 * the driver with its Config and starts a pump thread that hands waiting bytes to the driver's
 * receive handler. It then calls Enable, checks the commands the simulator logged and the readings
 * the driver raised as events, and ends with Disable. WaitUntil processes Windows Forms messages
 * while it polls, so the drivers' timers run on the test thread during each wait.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Xml;
using EldaTo.Hardware.Drivers;
using EldaTo.Toolbox;
using Xunit;

namespace Devices.Tests
{
    /// <summary>
    /// The PEV drivers of 006 against the PEV simulator, configured by an element like the
    /// measurement's KONFIG/LOKALIS/MERES/VIZSGASOR/... node.
    /// </summary>
    public class PevDriverTests
    {
        /// <summary>
        /// Returns the root element of the parsed text; malformed XML throws from LoadXml.
        /// </summary>
        static XmlNode Config(string xml) { var d = new XmlDocument(); d.LoadXml(xml); return d.DocumentElement; }

        /// <summary>
        /// Builds one relay step with an attribute per character, indexed from RELE00. A '1' gives
        /// "true" and any other character gives "false", so "1100" yields RELE00 and RELE01 true
        /// and RELE02 and RELE03 false.
        /// </summary>
        static string Relays(string bits) =>
            "<SOR PARANCS=\"Relé állások\"" + string.Concat(bits.Select((b, i) => $" RELE{i:D2}=\"{(b == '1' ? "true" : "false")}\"")) + "/>";

        /// <summary>
        /// The start sequence sets the first relay, waits 300.5, then sets the first two relays;
        /// the stop sequence clears all of them. The test expects these as DOU(01,00), DOU(03,00)
        /// and DOU(00,00), and its force assertion uses the multipliers 1.5, 2 and 0.5.
        /// </summary>
        static string CarBench(string port) => $@"<FEKPAD><SZEMELY><COM_PORT ERTEK=""{port}""/><X2 ERTEK=""false""/><BEFEKEZES_TIPUSA ERTEK=""nyomaték""/>
  <ELEKTRONIKA><CSATORNA_FEKERO_BAL ERTEK=""0""/><CSATORNA_FEKERO_JOBB ERTEK=""1""/><SZORZO_FEKERO_BAL ERTEK=""1.5""/><SZORZO_FEKERO_JOBB ERTEK=""2""/>
    <SZORZO_PEDALERO ERTEK=""0.5""/><INVERTERES ERTEK=""false""/><INVERTER_ID_BAL ERTEK=""1""/><INVERTER_ID_JOBB ERTEK=""2""/><INVERTER_FREKVENCIA ERTEK=""50.0""/>
    <NYOMATEK_FORGATAS ERTEK=""50""/><NYOMATEK_BEFEKEZES ERTEK=""80""/><NYOMATEK_FELFUTAS ERTEK=""2.5""/><BIZTONSAGI_RELE ERTEK=""7""/>
    <RELE_SZEKVENCIAK><NORMAL>
      <INDITAS>{Relays("1000000000000000")}<SOR PARANCS=""Várakozás"" INTERVALLUM=""300.5""/>{Relays("1100000000000000")}</INDITAS>
      <LEALLITAS>{Relays("0000000000000000")}</LEALLITAS>
    </NORMAL></RELE_SZEKVENCIAK></ELEKTRONIKA></SZEMELY></FEKPAD>";

        [Fact]
        public void BrakeTesterStartsByRelaySequenceReportsForcesAndStops()
        {
            using var sim = new Simulator("pev.py");
            var drv = new PveBrakeTesterDriver { Config = Config(CarBench(sim.Port)), MechType = PveBrakeTesterDriver.MechTypes.CarBrakeTester, OperatingPower = PveBrakeTesterDriver.OperatingPowers.PedalPower };
            // Pump reads the driver's port field when it is called, so it has to come after the
            // driver is constructed.
            using var pump = Simulator.Pump(drv);
            BrakeData last = null;
            // A null value means the event has not fired yet; otherwise it holds IsStarted as it
            // stood inside the handler.
            bool? startedSeen = null, stoppedSeen = null;
            drv.BrakeDataReceived += (s, e) => last = e.BrakeData;
            drv.Started += (s, e) => startedSeen = drv.IsStarted;
            drv.Stopped += (s, e) => stoppedSeen = drv.IsStarted;

            // Version and SerialNo are asserted right after Enable with no wait, so Enable has
            // already read them by the time it returns.
            drv.Enable();
            Assert.True(drv.IsEnabled);
            Assert.Equal(new Version(3, 1), drv.Version);
            Assert.Equal("PEV000123", drv.SerialNo);
            Assert.True(Simulator.WaitUntil(() => sim.Received.Contains("MEA")));
            Assert.Contains("MES(0,1,0,8,0)", sim.Received);

            var watch = Stopwatch.StartNew();
            drv.Start();
            Assert.True(Simulator.WaitUntil(() => startedSeen != null));
            Assert.True(startedSeen);
            // Started comes only after the 300.5 wait in the start sequence, so less than 290 ms
            // here would mean the wait step was skipped.
            Assert.True(watch.ElapsedMilliseconds >= 290);
            // SequenceEqual needs exactly these two DOU commands in this order; any extra DOU
            // command fails the check until the timeout.
            Assert.True(Simulator.WaitUntil(() => sim.Received.Where(c => c.StartsWith("DOU")).SequenceEqual(new[] { "DOU(01,00)", "DOU(03,00)" })));

            // Raw 600 / 700 / 300 times the configured multipliers, once the filters have settled.
            Assert.True(Simulator.WaitUntil(() => last != null && last.Side[Side.Left].BrakePower == 900 && last.Side[Side.Right].BrakePower == 1400 && last.OperatingPower == 150));

            drv.Stop();
            Assert.True(Simulator.WaitUntil(() => stoppedSeen != null));
            // False shows that IsStarted has already been cleared by the time Stopped is raised.
            Assert.False(stoppedSeen);
            Assert.True(Simulator.WaitUntil(() => sim.Received.Contains("DOU(00,00)")));
            drv.Disable();
            Assert.True(Simulator.WaitUntil(() => sim.Received.Contains("STO")));
        }
        [Fact]
        public void SuspensionTesterRunsOneSideForItsRunTimeAndReportsWeights()
        {
            using var sim = new Simulator("pev.py");
            var drv = new PveSuspensionTesterDriver { Config = Config($@"<LENGPAD><COM_PORT ERTEK=""{sim.Port}""/><FELPORGESI_IDO ERTEK=""1.5""/><X2 ERTEK=""false""/>
  <ELEKTRONIKA><RELE_MOTOR_BAL ERTEK=""2""/><RELE_MOTOR_JOBB ERTEK=""3""/><CSATORNA_TALPERO_BAL ERTEK=""2""/><CSATORNA_TALPERO_JOBB ERTEK=""3""/>
    <SZORZO_TALPERO_BAL ERTEK=""0.5""/><SZORZO_TALPERO_JOBB ERTEK=""0.25""/></ELEKTRONIKA></LENGPAD>") };
            using var pump = Simulator.Pump(drv);
            SuspensionData last = null;
            // The value -1 marks "not stopped yet". The watch starts only just before Start, so
            // the time is measured from Start.
            long stoppedAt = -1;
            var watch = new Stopwatch();
            drv.SuspensionDataReceived += (s, e) => last = e.SuspensionData;
            drv.Stopped += (s, e) => stoppedAt = watch.ElapsedMilliseconds;

            drv.Enable();
            Assert.True(Simulator.WaitUntil(() => sim.Received.Contains("MEB")));
            Assert.Contains("MES(0,3,2,8,0)", sim.Received);
            // With the multipliers 0.5 and 0.25, these weights put the simulated readings at 1200
            // and 1300.
            Assert.True(Simulator.WaitUntil(() => last != null && last.Side[Side.Left].Weight == 600 && last.Side[Side.Right].Weight == 325));

            watch.Start();
            drv.Start(Side.Right);
            Assert.True(Simulator.WaitUntil(() => stoppedAt >= 0));
            // The configured run time of 1.5 gives about 1500 ms; the window leaves room for timer
            // delay.
            Assert.InRange(stoppedAt, 1400, 3000);
            // The right side's motor relay is configured as 3. The test expects DOU(08,00) while
            // it runs and DOU(00,00) once the run time ends.
            Assert.True(Simulator.WaitUntil(() => sim.Received.Where(c => c.StartsWith("DOU")).SequenceEqual(new[] { "DOU(08,00)", "DOU(00,00)" })));
            drv.Disable();
        }

        [Fact]
        public void WeightTesterReportsWeights()
        {
            using var sim = new Simulator("pev.py");
            var drv = new PveWeightTesterDriver { Config = Config($@"<TENGELYTERHELES_MERO><COM_PORT ERTEK=""{sim.Port}""/><X2 ERTEK=""true""/>
  <ELEKTRONIKA><CSATORNA_TALPERO_BAL ERTEK=""4""/><CSATORNA_TALPERO_JOBB ERTEK=""5""/><SZORZO_TALPERO_BAL ERTEK=""1.25""/><SZORZO_TALPERO_JOBB ERTEK=""2""/></ELEKTRONIKA></TENGELYTERHELES_MERO>") };
            using var pump = Simulator.Pump(drv);
            SuspensionData last = null;
            drv.WeightDataReceived += (s, e) => last = e.SuspensionData;

            drv.Enable();
            // 1500 and 2600 are 1200 × 1.25 and 1300 × 2.
            Assert.True(Simulator.WaitUntil(() => last != null && last.Side[Side.Left].Weight == 1500 && last.Side[Side.Right].Weight == 2600));
            Assert.Contains("MES(1,5,4,8,0)", sim.Received);
            drv.Disable();
        }

        [Fact]
        public void OlderFirmwareAnsweringAtTheConfiguredRateStartsMeasuring()
        {
            using var sim = new Simulator("pev.py");
            sim.Set("version=2.4");
            // Gives the simulator time to read the version setting before the driver connects.
            System.Threading.Thread.Sleep(300);
            var drv = new PveWeightTesterDriver { Config = Config($@"<TENGELYTERHELES_MERO><COM_PORT ERTEK=""{sim.Port}""/><X2 ERTEK=""false""/>
  <ELEKTRONIKA><CSATORNA_TALPERO_BAL ERTEK=""4""/><CSATORNA_TALPERO_JOBB ERTEK=""5""/><SZORZO_TALPERO_BAL ERTEK=""1""/><SZORZO_TALPERO_JOBB ERTEK=""1""/></ELEKTRONIKA></TENGELYTERHELES_MERO>") };
            using var pump = Simulator.Pump(drv);

            drv.Enable();
            // The version is read straight from the simulator, so the version set above must have
            // taken effect before Enable.
            Assert.Equal(new Version(2, 4), drv.Version);
            Assert.True(Simulator.WaitUntil(() => sim.Received.Contains("MEB")));
            drv.Disable();
        }

        [Fact]
        public void TrackTesterReportsSideSlip()
        {
            using var sim = new Simulator("pev.py");
            var drv = new PveTrackTesterDriver { Config = Config($@"<OLDALCSUSZASMERO><COM_PORT ERTEK=""{sim.Port}""/><SZORZO ERTEK=""0.1""/></OLDALCSUSZASMERO>") };
            using var pump = Simulator.Pump(drv);
            TrackData last = null;
            drv.TrackDataReceived += (s, e) => last = e.TrackData;

            drv.Enable();
            Assert.True(Simulator.WaitUntil(() => last != null));
            // Shift is the analog value times SZORZO: 300 × 0.1 = 30.0, compared to 6 decimal
            // places.
            Assert.Equal(300, last.ShiftAnalog);
            Assert.Equal(30.0, last.Shift, 6);
            drv.Disable();
        }
    }
}
