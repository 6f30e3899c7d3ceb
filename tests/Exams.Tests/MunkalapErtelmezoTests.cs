/*
 * Checks that MunkalapErtelmezo reads the brake bench type, fuel, emission program and category
 * limits out of worksheets built by Sheets. Sheets.Szotar sets or clears the dictionary on the
 * shared ConfigProvider.Instance, so each test first decides whether limits come from the seed
 * database or from the parser itself. The ConfigProvider collection keeps these tests from running
 * in parallel with other tests in that collection.
 */
using System.Globalization;
using System.Xml;
using EldaTo.Devices;
using VelteRa.Common;
using VelteRa3.Exams;
using Xunit;

namespace Exams.Tests
{
    [Collection("ConfigProvider")]
    public class MunkalapErtelmezoTests
    {
        [Fact]
        public void PetrolCarTruckAndMotorcycleAreReadFromTheWorksheet()
        {
            // Clears any dictionary a previous test left behind, so the limits asserted below
            // don't depend on the order the tests run in.
            Sheets.Szotar(null);
            var car = new MunkalapErtelmezo(Sheets.Worksheet(Sheets.Jarmu("00205", "04402", "01313")));
            Assert.Equal(BrakeBenchType.Car, car.fekpadFajta);
            Assert.Equal(FuelType.Petrol, car.uzemanyag);
            Assert.Equal(EmissionProgram.PetrolWithOBD, car.EmiPrg);
            Assert.True(car.OTTO && car.OBD);
            Assert.Equal(9, car.KVOkod);
            // No dictionary: the M1 limits of the code.
            Assert.Equal(59.1, car.lsze);
            Assert.Equal(63, car.ffa1);

            // An OBD diesel without communication falls back to the plain diesel program.
            var truck = new MunkalapErtelmezo(Sheets.Worksheet(Sheets.Jarmu("00209", "04403", "01321").Replace("<MOTOR ", "<MOTOR NINCS_KOMMUNIKACIO='true' ")));
            Assert.Equal(BrakeBenchType.Truck, truck.fekpadFajta);
            Assert.Equal(FuelType.Diesel, truck.uzemanyag);
            Assert.Equal(EmissionProgram.Diesel, truck.EmiPrg);
            Assert.False(truck.OTTO);

            var bike = new MunkalapErtelmezo(Sheets.Worksheet(Sheets.Jarmu("00201", "04401", "01301")));
            Assert.Equal(BrakeBenchType.Bike, bike.fekpadFajta);
            Assert.Equal(EmissionProgram.PetrolNoCatalyst, bike.EmiPrg);
            // The motorcycle must get KVOkod 0 where the car above got 9.
            Assert.Equal(0, bike.KVOkod);
        }

        [Theory]
        [InlineData("1", EmissionProgram.PetrolNoCatalyst)]
        [InlineData("7", EmissionProgram.PetrolOnlyOBD)]
        [InlineData("9", EmissionProgram.ZeroEmission)]
        public void MeasuringProgramCodeGivesTheEmissionProgram(string kod, EmissionProgram program)
        {
            // The same vehicle gives PetrolWithOBD without this attribute, so each case shows the
            // code deciding the program; the second constructor argument true is passed only here.
            var ws = Sheets.Worksheet(Sheets.Jarmu("00205", "04402", "01313").Replace("<MOTOR ", "<MOTOR MERESI_PROGRAM_KOD='" + kod + "' "));
            Assert.Equal(program, new MunkalapErtelmezo(ws, true).EmiPrg);
        }

        [Fact]
        public void SeedCategoriesCarryJarmusNameAndTheirLimitsTable()
        {
            XmlDocument seed = Sheets.Seed();
            // Loads the seed's SZOTAR as the dictionary; the finally clears it so later tests in
            // the collection see none.
            Sheets.Szotar(seed.SelectSingleNode("ROOT/SZOTAR"));
            try
            {
                // Runs every vehicle category ID in the seed through both the parser and Jarmu,
                // which must agree on the category name.
                foreach (XmlElement elem in seed.SelectNodes("ROOT/SZOTAR/JARMUKATEGORIA/ELEM"))
                {
                    string jarmuXml = Sheets.Jarmu(elem.GetAttribute("ID"), "04403", "01306");
                    var ertelmezo = new MunkalapErtelmezo(Sheets.Worksheet(jarmuXml));
                    var jarmu = new Jarmu(Sheets.Worksheet(jarmuXml), Sheets.Konfig(), new XmlDocument());
                    Assert.Equal(jarmu.kategoria.ToString(), ertelmezo.JKkod);
                    // The category name selects its limits row in the seed's KAT table; if no row
                    // matches, NotNull fails before any limit is compared.
                    XmlElement kat = (XmlElement)seed.SelectSingleNode("ROOT/KAT/SOR[@MEGNEVEZES='" + ertelmezo.JKkod + "']");
                    Assert.NotNull(kat);
                    Assert.Equal(double.Parse(kat.GetAttribute("LSZE"), CultureInfo.InvariantCulture), ertelmezo.lsze);
                    Assert.Equal(double.Parse(kat.GetAttribute("AE"), CultureInfo.InvariantCulture), ertelmezo.ae);
                    Assert.Equal(double.Parse(kat.GetAttribute("KTD"), CultureInfo.InvariantCulture), ertelmezo.ktd);
                    Assert.Equal(double.Parse(kat.GetAttribute("KTT"), CultureInfo.InvariantCulture), ertelmezo.ktt);
                    // The six brake-share fields must add up to 100 for every category.
                    Assert.Equal(100, ertelmezo.ffa1 + ertelmezo.ffa2 + ertelmezo.ffa3 + ertelmezo.ffa4 + ertelmezo.ffa5 + ertelmezo.ffa6);
                }

                // With the dictionary loaded, a truck category must no longer get the 59.1 limit
                // that the car got without a dictionary.
                var truck = new MunkalapErtelmezo(Sheets.Worksheet(Sheets.Jarmu("00210", "04403", "01306")));
                Assert.Equal(BrakeBenchType.Truck, truck.fekpadFajta);
                Assert.Equal("N2", truck.JKkod);
                Assert.NotEqual(59.1, truck.lsze);
            }
            finally { Sheets.Szotar(null); }
        }
    }
}
