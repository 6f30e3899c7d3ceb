/*
 * Builds Jarmu objects from generated worksheets and the test configuration, and checks what they
 * derive. The derived values are the category, the axles, each axle's brakes and sides, the brake
 * bench to use, timing values, operating-force limits and each side's working points. One test
 * repeats a build under en-US to show the configured decimals don't depend on the culture.
 * MeresUtil's force limits and tolerances are checked against category, force source and brake
 * line.
 */
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Xml;
using EldaTo.Hardware.Drivers;
using EldaTo.Toolbox;
using EldaTo.Xml;
using VelteRa.Common;
using VelteRa3.Exams;
using Xunit;

namespace Exams.Tests
{
    public class JarmuTests
    {
        /// <summary>
        /// Only the category code and an optional brake fragment vary; fuel and the second code are
        /// fixed.
        /// </summary>
        static Jarmu Car(string kategoria = "00205", string fek = "") =>
            new Jarmu(Sheets.Worksheet(Sheets.Jarmu(kategoria, "04402", "01305", fek: fek)), Sheets.Konfig(), new XmlDocument());

        [Fact]
        public void TwoAxleCarGetsAxlesBrakesAndWorkingPoints()
        {
            Jarmu jarmu = Car();

            // Category code 00205 gives M1.
            Assert.Equal(Category.M1, jarmu.kategoria);
            Assert.Equal(new[] { 'A', 'B' }, jarmu.tengelyek.Keys.ToArray());
            Tengely a = jarmu.tengelyek['A'], b = jarmu.tengelyek['B'];
            // Axle A is driven and has disc brakes; B has none and carries the parking brake as
            // well.
            Assert.True(a.hajtott && a.tarcsafekes && !b.tarcsafekes);
            Assert.Equal(new[] { BrakeSystem.Service }, a.fekek.Keys.ToArray());
            Assert.Equal(new[] { BrakeSystem.Service, BrakeSystem.Parking }, b.fekek.Keys.ToArray());
            Assert.Equal(new[] { Side.Left, Side.Right }, a.fekek[BrakeSystem.Service].oldalak.Keys.ToArray());
            // Left and right sides on the axle select the car brake bench.
            Assert.Equal(PveBrakeTesterDriver.MechTypes.CarBrakeTester, a.hasznalandoFekpadTipus);
            // 2.25 m at 2.7 km/h.
            Assert.Equal(3.0, a.T0, 6);
            Assert.Equal(1.5, a.maxCsuszasiIdo);

            Fek uzemi = a.fekek[BrakeSystem.Service], rogzito = b.fekek[BrakeSystem.Parking];
            Assert.Equal(BrakeLine.Air, uzemi.fektipus);
            Assert.Equal(OperatingPower.PedalPower, uzemi.mukodteroEro);
            Assert.Equal(500, uzemi.Pemax);
            Assert.Equal(OperatingPower.MusclePower, rogzito.mukodteroEro);
            Assert.Equal(400, rogzito.Pemax);
            // Pterv equals the service brake's Pemax, 500.
            Assert.Equal(500, jarmu.Pterv);

            // Working points: three for the service brake, one for the parking brake.
            FekOldal bal = uzemi.oldalak[Side.Left];
            // Working points are numbered from 1.
            Assert.Equal(new[] { 1, 2, 3 }, bal.munkapontok.Select(m => m.sorszam).ToArray());
            Assert.Single(rogzito.oldalak[Side.Right].munkapontok);
            bal.munkapontok[0].mkT = 100;
            bal.munkapontok[0].mvT = 200;
            // mkTvalos is the mean of mkT and mvT here: (100 + 200) / 2 = 150.
            Assert.Equal(150, bal.munkapontok[0].mkTvalos);
        }

        [Fact]
        public void MotorcycleWheelIsMeasuredOnTheBikeBench()
        {
            Tengely a = Car("00201").tengelyek['A'];
            // A motorcycle wheel has a single Bike side instead of left and right.
            Assert.Equal(new[] { Side.Bike }, a.fekek[BrakeSystem.Service].oldalak.Keys.ToArray());
            Assert.Equal(PveBrakeTesterDriver.MechTypes.BikeBrakeTester, a.hasznalandoFekpadTipus);
        }

        [Fact]
        public void TractorCodeAndDotCultureSettings()
        {
            // Category code 22601 gives a T3 tractor with two axles.
            Jarmu traktor = Car("22601");
            Assert.Equal(Category.T3, traktor.kategoria);
            Assert.Equal(new[] { 'A', 'B' }, traktor.tengelyek.Keys.ToArray());

            XmlExtendedDocument munkalap = Sheets.Worksheet(Sheets.Jarmu("00205", "04402", "01305"));
            // After the build, finally sets hu-HU back rather than a saved culture, since the
            // other tests run under hu-HU.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
            Tengely a;
            try { a = new Jarmu(munkalap, Sheets.Konfig(), new XmlDocument()).tengelyek['A']; }
            finally { Thread.CurrentThread.CurrentCulture = new CultureInfo("hu-HU"); }
            // These are the same values as under hu-HU, so the configured decimals are read the
            // same way under both cultures.
            Assert.Equal(1.5, a.maxCsuszasiIdo);
            Assert.Equal(3.0, a.T0, 6);
        }

        [Fact]
        public void OperatingForceLimitsAndTolerances()
        {
            Jarmu m1 = Car(), n1 = Car("00209");
            // The pedal limit rises from 500 for M1 to 700 for N1; under air pressure the brake
            // line decides the limit: 4.5 hydraulic, 6 air.
            Assert.Equal(500, MeresUtil.SzamitPemax(m1, OperatingPower.PedalPower, BrakeLine.Hydraulic));
            Assert.Equal(700, MeresUtil.SzamitPemax(n1, OperatingPower.PedalPower, BrakeLine.Hydraulic));
            Assert.Equal(600, MeresUtil.SzamitPemax(n1, OperatingPower.MusclePower, BrakeLine.None));
            Assert.Equal(4.5, MeresUtil.SzamitPemax(n1, OperatingPower.AirPressure, BrakeLine.Hydraulic));
            Assert.Equal(6, MeresUtil.SzamitPemax(n1, OperatingPower.AirPressure, BrakeLine.Air));

            Fek pedal = m1.tengelyek['A'].fekek[BrakeSystem.Service];
            // With true, the pedal tolerance steps up with the force: 40 gives 5, 80 gives 8, 150
            // gives 10, 200 gives 12. With false, it is larger: 150 gives 15, 300 gives 20.
            Assert.Equal(5, MeresUtil.SzamitPT(m1, pedal, 40, true));
            Assert.Equal(8, MeresUtil.SzamitPT(m1, pedal, 80, true));
            Assert.Equal(10, MeresUtil.SzamitPT(m1, pedal, 150, true));
            Assert.Equal(12, MeresUtil.SzamitPT(m1, pedal, 200, true));
            Assert.Equal(15, MeresUtil.SzamitPT(m1, pedal, 150, false));
            Assert.Equal(20, MeresUtil.SzamitPT(m1, pedal, 300, false));
            // Under air pressure the tolerance is 0.10 with true and 0.15 with false, for a given
            // force of 0.
            pedal.mukodteroEro = OperatingPower.AirPressure;
            Assert.Equal(0.10, MeresUtil.SzamitPT(m1, pedal, 0, true));
            Assert.Equal(0.15, MeresUtil.SzamitPT(m1, pedal, 0, false));
            Fek rogzito = m1.tengelyek['B'].fekek[BrakeSystem.Parking];
            rogzito.mukodteroEro = OperatingPower.AirPressure;
            // The parking brake under air pressure gets 0.25 where the service brake got 0.10.
            Assert.Equal(0.25, MeresUtil.SzamitPT(m1, rogzito, 0, true));
        }
    }
}
