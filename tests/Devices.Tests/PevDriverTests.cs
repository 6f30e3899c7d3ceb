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
        static XmlNode Config(string xml) { var d = new XmlDocument(); d.LoadXml(xml); return d.DocumentElement; }

        static string Relays(string bits) =>
            "<SOR PARANCS=\"Relé állások\"" + string.Concat(bits.Select((b, i) => $" RELE{i:D2}=\"{(b == '1' ? "true" : "false")}\"")) + "/>";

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
            using var pump = Simulator.Pump(drv);
            BrakeData last = null;
            bool? startedSeen = null, stoppedSeen = null;
            drv.BrakeDataReceived += (s, e) => last = e.BrakeData;
            drv.Started += (s, e) => startedSeen = drv.IsStarted;
            drv.Stopped += (s, e) => stoppedSeen = drv.IsStarted;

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
            Assert.True(watch.ElapsedMilliseconds >= 290);
            Assert.True(sim.Received.ToList().IndexOf("DOU(01,00)") < sim.Received.ToList().IndexOf("DOU(03,00)"));

            // Raw 600 / 700 / 300 times the configured multipliers, once the filters have settled.
            Assert.True(Simulator.WaitUntil(() => last != null && last.Side[Side.Left].BrakePower == 900 && last.Side[Side.Right].BrakePower == 1400 && last.OperatingPower == 150));

            drv.Stop();
            Assert.True(Simulator.WaitUntil(() => stoppedSeen != null));
            Assert.False(stoppedSeen);
            Assert.Contains("DOU(00,00)", sim.Received);
            drv.Disable();
            Assert.True(Simulator.WaitUntil(() => sim.Received.Contains("STO")));
        }
    }
}
