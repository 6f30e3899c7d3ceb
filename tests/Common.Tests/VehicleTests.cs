/*
 * Tests reading a vehicle record from the JARMU sample below and writing it back. The first test
 * reads the sample with Vehicle.FromXml, writes it into an empty JARMU element with ToXml, and
 * compares the two attribute sets through Flatten. The theory swaps in other category codes and
 * calls AddTempData before it checks bike status and the per-axle brake bench, sides and parking
 * brake.
 */
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Xml;
using EldaTo.Devices;
using EldaTo.Toolbox;
using VelteRa.Common;
using Xunit;

namespace Common.Tests
{
    public class VehicleTests
    {
        const string Jarmu =
            "<JARMU RENDSZAM='ABC123' ALVAZSZAM='WVWZZZ1JZXW000001' GYARTMANY_KOD='0042' TIPUS='1J' KERESKEDELMI_MEGNEVEZES='Golf' " +
            "EVJARAT='2004' FUTOTT_KM='181000' OSSZTOMEG='1750' JARMUKATEGORIA_KOD='00205'>" +
            "<FEK UZEMI_FEK_KOD='01901' ROGZITOFEK_KOD='02706' FEKSZERVO_KOD='02102' ABS='true' SPERR='true' TERVEZESI_NYOMAS='6.5' " +
            "LSZE='58' LSZE_ROGZ='16' AE='5.8' AE_ROGZ='2' KT_TARCSAFEK='0.95' KT_DOBFEK='0.9'>" +
            "<TENGELY JELZES='A' KORMANYZOTT='true' HAJTOTT='true' FEKERO_FELOSZTAS='63' />" +
            "<TENGELY JELZES='B' DOBFEKES='true' ROGZITOFEKES='true' FEKERO_FELOSZTAS='37' />" +
            "</FEK>" +
            "<MOTOR MOTORSZAM='AXR123' HENGERURTARTALOM='1896' UTEMSZAM='4' UZEMANYAG_KOD='04403' KORNYEZETVEDELMI_OSZTALY_KOD='01327' MERESI_PROGRAM_KOD='7' TURBO='true' />" +
            "</JARMU>";

        static string[] Flatten(XmlElement e) =>
            e.SelectNodes("descendant-or-self::*/@*").Cast<XmlAttribute>()
             .Select(a => a.OwnerElement.Name + (a.OwnerElement.GetAttribute("JELZES") is var j && j != "" ? "[" + j + "]" : "") + "@" + a.Name + "=" + a.Value)
             .OrderBy(s => s).ToArray();

        [Fact]
        public void JarmuReadAndWrittenBackGivesTheSameAttributes()
        {
            // hu-HU uses a comma as its decimal separator, so values such as
            // TERVEZESI_NYOMAS='6.5' only come back unchanged if reading and writing them do not
            // depend on the thread culture.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("hu-HU");
            var source = new XmlDocument();
            source.LoadXml(Jarmu);

            Vehicle vehicle = Vehicle.FromXml(source.DocumentElement);
            var target = new XmlDocument();
            // ToXml writes into an existing element, so the target first gets an empty JARMU root.
            target.LoadXml("<JARMU/>");
            vehicle.ToXml(target.DocumentElement);

            // Equal sorted arrays mean that every attribute comes back with the same value and
            // that none is added or lost.
            Assert.Equal(Flatten(source.DocumentElement), Flatten(target.DocumentElement));
            // In the sample, 5.8 appears only in AE, so this checks that this attribute ends up in
            // DecelerationMinService even under the comma culture.
            Assert.Equal(5.8, vehicle.DriveTrain.DecelerationMinService);
            Assert.True(vehicle.IsParkingBrakePresent);
            Assert.False(vehicle.IsAirServiceBrake);
        }

        [Theory]
        [InlineData("00205", false, BrakeBenchType.Car, BrakeBenchType.Car)]     // M1
        [InlineData("00210", false, BrakeBenchType.Truck, BrakeBenchType.Truck)] // N2
        [InlineData("00201", true, BrakeBenchType.Bike, BrakeBenchType.Bike)]    // L3 motorcycle
        [InlineData("00202", false, BrakeBenchType.Bike, BrakeBenchType.Car)]    // L4 trike: one track on axle A only
        public void CategoryDecidesBikeAndBrakeBench(string category, bool bike, BrakeBenchType axleA, BrakeBenchType axleB)
        {
            var doc = new XmlDocument();
            // The quoted '00205' appears only in JARMUKATEGORIA_KOD, so only the category code
            // changes.
            doc.LoadXml(Jarmu.Replace("'00205'", "'" + category + "'"));
            Vehicle vehicle = Vehicle.FromXml(doc.DocumentElement);

            // The Temp values asserted below are read after this call.
            vehicle.AddTempData();

            Assert.Equal(bike, vehicle.IsBike);
            Assert.Equal(new[] { axleA, axleB }, vehicle.DriveTrain.Axles.Select(a => a.Temp.BrakeBench).ToArray());
            // Axle A is expected to have the single Center side when its bench is Bike, and Left
            // and Right otherwise.
            Assert.Equal(axleA == BrakeBenchType.Bike ? new[] { Side.Center } : new[] { Side.Left, Side.Right }, vehicle.DriveTrain.Axles[0].Temp.Sides);
            // Axle B has ROGZITOFEKES='true' in the sample, and its parking brake data is expected
            // for every category in the rows above.
            Assert.NotNull(vehicle.DriveTrain.Axles[1].Temp.ParkingBrake);
        }
    }
}
