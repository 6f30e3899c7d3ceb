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
            Assert.Equal(0, bike.KVOkod);
        }

        [Theory]
        [InlineData("1", EmissionProgram.PetrolNoCatalyst)]
        [InlineData("7", EmissionProgram.PetrolOnlyOBD)]
        [InlineData("9", EmissionProgram.ZeroEmission)]
        public void MeasuringProgramCodeGivesTheEmissionProgram(string kod, EmissionProgram program)
        {
            var ws = Sheets.Worksheet(Sheets.Jarmu("00205", "04402", "01313").Replace("<MOTOR ", "<MOTOR MERESI_PROGRAM_KOD='" + kod + "' "));
            Assert.Equal(program, new MunkalapErtelmezo(ws, true).EmiPrg);
        }

        [Fact]
        public void CategoryLimitsComeFromTheDictionaryWithDrumAndDiscFactorsInPlace()
        {
            Sheets.Szotar("<ELEM ID='00209' MEGNEVEZES='N3' LSZE='45' LSZE_ROGZ='15' AE='4.5' AE_ROGZ='1.5' KTD='0.8' KTT='0.9' FFA1='40' FFA2='30' FFA3='30' FFA4='0' FFA5='0' FFA6='0'/>");
            try
            {
                var truck = new MunkalapErtelmezo(Sheets.Worksheet(Sheets.Jarmu("00209", "04403", "01306")));
                Assert.Equal("N3", truck.JKkod);
                Assert.Equal(45, truck.lsze);
                Assert.Equal(0.8, truck.ktd);
                Assert.Equal(0.9, truck.ktt);
                Assert.Equal(30, truck.ffa3);
            }
            finally { Sheets.Szotar(null); }
        }
    }
}
