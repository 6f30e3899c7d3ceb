/*
 * Rates the emission measurements of a vehicle without controlled emissions. Each case builds a
 * worksheet from the Sheets helpers with a fuel code, a second code and measured values, then runs
 * the evaluator with the test configuration. The MINOSITES results are then read back from under
 * the measurement element. The ConfigProvider collection makes xUnit run these tests one at a time
 * with the other tests of that collection.
 */
using EldaTo.Xml;
using VelteRa3.Exams;
using Xunit;

namespace Exams.Tests
{
    [Collection("ConfigProvider")]
    public class EvaluatorTests
    {
        /// <summary>
        /// This is the path prefix of the green card measurement; the assertions append attribute
        /// or child paths to it.
        /// </summary>
        const string Zk = "MUNKALAP/VIZSGALATOK/VIZSGALAT/MERESEK/MUSZAKI_VIZSGA/ZOLDKARTYA/MERES/";

        static XmlExtendedDocument Rated(string uzemanyag, string kvo, string mert)
        {
            Sheets.Szotar(null);
            // The measured values are placed under MERES beside an engine temperature of 85.
            var ws = Sheets.Worksheet(Sheets.Jarmu("00205", uzemanyag, kvo), "<MUSZAKI_VIZSGA><ZOLDKARTYA/></MUSZAKI_VIZSGA>",
                "<MUSZAKI_VIZSGA><ZOLDKARTYA><MERES><MOTORHOMERSEKLET MERT='85'/>" + mert + "</MERES></ZOLDKARTYA></MUSZAKI_VIZSGA>");
            // Evaluate writes its ratings into ws, which is returned for the assertions.
            new EvaluatorForNotControlledEmissionMeasures(ws, Sheets.Konfig()).Evaluate();
            return ws;
        }

        [Theory]
        [InlineData("0.98", "Alkalmas")]
        [InlineData("1.2", "Alkalmatlan")]
        public void RegulatedCatalystPetrolCarIsRatedOnTheLambdaWindow(string lambda, string minosites)
        {
            // Regulated catalyst, no OBD, registered 2010: CO limits 0.3 idle and 0.2 raised idle, lambda 0.97..1.03.
            var ws = Rated("04402", "01305", "<ALAPJARAT><CO MERT='0.1'/></ALAPJARAT><LESZABALYOZAS><CO MERT='0.1'/><LAMBDA MERT='" + lambda + "'/></LESZABALYOZAS>");
            // 0.98 is inside the 0.97 to 1.03 window and passes; 1.2 is outside and fails. Because
            // idle CO 0.1 is within its limit, the lambda rating decides the overall one.
            Assert.Equal(minosites, ws.GetAttributeValue(Zk + "LESZABALYOZAS/LAMBDA/@MINOSITES"));
            Assert.Equal(minosites, ws.GetAttributeValue(Zk + "@MINOSITES"));
            Assert.Equal("Alkalmas", ws.GetAttributeValue(Zk + "ALAPJARAT/@MINOSITES"));
            // The fuel code is copied onto the measurement element.
            Assert.Equal("04402", ws.GetAttributeValue(Zk + "@UZEMANYAG"));
        }

        [Fact]
        public void IdleCoAboveTheLimitOrAFailedVisualCheckFailsThePetrolCar()
        {
            var ws = Rated("04402", "01305", "<ALAPJARAT><CO MERT='0.4'/></ALAPJARAT><LESZABALYOZAS><LAMBDA MERT='1.0'/></LESZABALYOZAS>");
            // An idle CO of 0.4 is above the 0.3 limit, so both the CO and the whole measurement
            // fail, even though lambda 1.0 is inside the window.
            Assert.Equal("Alkalmatlan", ws.GetAttributeValue(Zk + "ALAPJARAT/CO/@MINOSITES"));
            Assert.Equal("Alkalmatlan", ws.GetAttributeValue(Zk + "@MINOSITES"));

            // OLAJSZIVARGAS='0' is a failed visual check, and it alone fails the measurement.
            ws = Rated("04402", "01305", "<SZEMREVETELEZES OLAJSZIVARGAS='0'/><LESZABALYOZAS><LAMBDA MERT='1.0'/></LESZABALYOZAS>");
            Assert.Equal("Alkalmatlan", ws.GetAttributeValue(Zk + "SZEMREVETELEZES/@MINOSITES"));
            Assert.Equal("Alkalmatlan", ws.GetAttributeValue(Zk + "@MINOSITES"));
        }

        [Theory]
        [InlineData("1.2", "Alkalmas")]
        [InlineData("2.0", "Alkalmatlan")]
        public void DieselIsRatedOnSmoke(string fustoles, string minosites)
        {
            // Registered after 2006-10-01: smoke limit 1.5.
            var ws = Rated("04403", "01306", "<LESZABALYOZAS><FUSTOLES MERT='" + fustoles + "'/></LESZABALYOZAS>");
            // 1.2 is under the 1.5 smoke limit and passes; 2.0 is over it and fails, failing the
            // whole measurement.
            Assert.Equal(minosites, ws.GetAttributeValue(Zk + "LESZABALYOZAS/FUSTOLES/@MINOSITES"));
            Assert.Equal(minosites, ws.GetAttributeValue(Zk + "@MINOSITES"));
            Assert.Equal("04403", ws.GetAttributeValue(Zk + "@UZEMANYAG"));
        }
    }
}
