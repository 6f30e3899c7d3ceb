/*
 * Reads a station configuration XML into a Customer, checks the controller panel and site settings
 * derived from it, then writes the customer back into an empty KONFIG root and checks the stored
 * values. The input mostly puts each value in a child element's ERTEK attribute; the checks on the
 * written document read attributes of the parent elements instead.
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
    public class CustomerTests
    {
        /// <summary>
        /// Builds an empty element carrying the value in ERTEK, e.g. Value("NEV", "Sor 1") gives
        /// &lt;NEV ERTEK='Sor 1'/&gt;.
        /// </summary>
        static string Value(string name, string value) => $"<{name} ERTEK='{value}'/>";
        /// <summary>
        /// Wraps left and right channel values for the given kind in ELEKTRONIKA, always marked
        /// INVERTERES true. Channels("3", "2") yields CSATORNA_FEKERO_BAL 3 and
        /// CSATORNA_FEKERO_JOBB 2.
        /// </summary>
        static string Channels(string left, string right, string kind = "FEKERO") =>
            $"<ELEKTRONIKA>{Value("CSATORNA_" + kind + "_BAL", left)}{Value("CSATORNA_" + kind + "_JOBB", right)}{Value("INVERTERES", "true")}</ELEKTRONIKA>";

        /// <summary>
        /// Company data, hardware key and product code, one user, and two text-valued settings
        /// whose Hungarian wording is parsed into TimeOnCert and PhotoDate.
        /// </summary>
        const string Global =
            "<GLOBALIS><CEG><ADATOK NEV='Teszt Kft.' IRSZ='1111' TELEPULES='Budapest' CIM='Fő utca 1.' />" +
            "<AZONOSITOK HARDVERKULCS_ID='HK-1' TERMEKKOD='P-1' /></CEG>" +
            "<FELHASZNALOK><FELHASZNALO LOGIN='vizsga' JELSZO='x' JOGSZINT='100' NEV='Vizsga Biztos' /></FELHASZNALOK>" +
            "<KOKIR><ORAPERC_BEKAPCSOL ERTEK='Csak dátum'/><DATUM_A_FOTORA ERTEK='Dátum és idő'/></KOKIR></GLOBALIS>";

        [Fact]
        public void StationConfigReadAndWrittenKeepsSiteAndControllerPanelSettings()
        {
            // Parsing and writing run under the Hungarian culture. The setting is not restored
            // afterwards, so it stays on this thread.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("hu-HU");
            // One machine with functions 0 and 21, brake tester sections for car (SZEMELY), truck
            // (TEHER) and motorbike (MOTOR), suspension and axle load channels, and two emission
            // settings.
            string config = "<KONFIG>" + Global + "<LOKALIS><GEP>" + Value("NEV", "Sor 1") +
                "<FUNKCIOK><FUNKCIO SORSZAM='0'/><FUNKCIO SORSZAM='21'/></FUNKCIOK></GEP>" +
                "<MERES><VIZSGASOR><FEKPAD>" +
                "<SZEMELY>" + Channels("3", "2") + Value("BEFEKEZES_TIPUSA", "Állógörgős, csak hajtott tengelyen") + Value("LENYOMAS_MUKODES", "Nyitó") + "</SZEMELY>" +
                "<TEHER>" + Channels("4", "5") + "</TEHER>" +
                "<MOTOR>" + Value("OLDAL", "Közép") + "<ELEKTRONIKA>" + Value("CSATORNA_FEKERO", "7") + "</ELEKTRONIKA></MOTOR>" +
                "</FEKPAD><LENGPAD>" + Channels("0", "1", "TALPERO") + "</LENGPAD>" +
                "<TENGELYTERHELES_MERO>" + Channels("1", "0", "TALPERO") + "</TENGELYTERHELES_MERO>" +
                "</VIZSGASOR><EMISSZIO><GAZELEMZO><LAMBDA_VISZONYSZAMOK>" + Value("BWCV", "2") + "</LAMBDA_VISZONYSZAMOK></GAZELEMZO><OBFCM>" + Value("TIPUS", "Texa RC3") + "</OBFCM></EMISSZIO></MERES></LOKALIS></KONFIG>";
            var doc = new XmlDocument();
            doc.LoadXml(config);

            Customer customer = Customer.FromXml(doc.DocumentElement);
            Site site = customer.Sites.Single();
            // Single() fails the test unless exactly one site, one client and one controller panel
            // are produced.
            var panel = site.Clients.Single().Settings.Devices.OfType<EldaToControllerPanel>().Single();
            // The expected result has car and bike brake testers supported and truck not, even
            // with a TEHER section present.
            Assert.True(panel.CarBrakeTesterSupported && panel.BikeBrakeTesterSupported && !panel.TruckBrakeTesterSupported);
            Assert.Equal(EldaToControllerPanelDriveMode.Inverter, panel.CarBrakeTesterDriveMode);
            // Left 3 and right 2 give ChannelPair23. Because the left channel is the higher of the
            // pair, SwapBrakePowers is expected to be set.
            Assert.Equal(EldaToControllerPanelChannels.ChannelPair23, panel.CarBrakeTesterChannels);
            Assert.True(panel.CarBrakeTesterSwapBrakePowers);
            Assert.Equal(BrakeTesterBrakingMode.StaticOnDrivenAxles, panel.CarBrakeTesterBrakingMode);
            Assert.Equal(BrakeTesterWheelSensingMode.Opening, panel.CarBrakeTesterWheelSensingMode);
            Assert.False(site.TimeOnCert);
            Assert.Equal(PhotoDateFormat.DateAndTime, site.PhotoDate);
            // MOTOR's OLDAL 'Közép' maps to Side.Center. Its single channel 7 is expected as
            // ChannelPair67.
            Assert.Equal(Side.Center, panel.BikeBrakeTesterSide);
            Assert.Equal(EldaToControllerPanelChannels.ChannelPair67, panel.BikeBrakeTesterChannels);

            var written = new XmlDocument();
            written.LoadXml("<KONFIG/>");
            customer.ToXml(written.DocumentElement);

            XmlElement w = written.DocumentElement;
            Assert.Equal("Teszt Kft.", w.GetValueAsString("GLOBALIS/CEG/ADATOK/@NEV"));
            Assert.Equal("Vizsga Biztos", w.GetValueAsString("GLOBALIS/FELHASZNALOK/FELHASZNALO[@LOGIN='vizsga']/@NEV"));
            Assert.Equal("HK-1", w.GetValueAsString("GLOBALIS/CEG/AZONOSITOK/@HARDVERKULCS_ID"));
            Assert.Equal("P-1", w.GetValueAsString("GLOBALIS/CEG/AZONOSITOK/@TERMEKKOD"));
            Assert.Equal("Csak dátum", w.GetValueAsString("GLOBALIS/KOKIR/@ORAPERC_BEKAPCSOL"));
            Assert.Equal("Dátum és idő", w.GetValueAsString("GLOBALIS/KOKIR/@DATUM_A_FOTORA"));
            // Function numbers must come back in their input order.
            Assert.Equal(new[] { "0", "21" }, w.SelectNodes("LOKALIS/GEP/FUNKCIOK/FUNKCIO/@SORSZAM").Cast<XmlAttribute>().Select(a => a.Value));
            XmlElement brake = (XmlElement)w.SelectSingleNode("LOKALIS/MERES/VIZSGASOR/FEKPAD");
            Assert.Equal("true", brake.GetValueAsString("SZEMELY/ELEKTRONIKA/@INVERTERES"));
            Assert.Equal("3", brake.GetValueAsString("SZEMELY/ELEKTRONIKA/@CSATORNA_FEKERO_BAL"));
            Assert.Equal("2", brake.GetValueAsString("SZEMELY/ELEKTRONIKA/@CSATORNA_FEKERO_JOBB"));
            Assert.Equal("Állógörgős, csak hajtott tengelyen", brake.GetValueAsString("SZEMELY/@BEFEKEZES_TIPUSA"));
            Assert.Equal("Nyitó", brake.GetValueAsString("SZEMELY/@LENYOMAS_MUKODES"));
            // Neither value appears in the input, so these asserts fix the defaults the writer
            // emits, false and 0.
            Assert.Equal("false", brake.GetValueAsString("SZEMELY/@OSSZKEREKES"));
            Assert.Equal("0", brake.GetValueAsString("SZEMELY/ELEKTRONIKA/@SZORZO_PEDALERO"));
            Assert.Equal("4", brake.GetValueAsString("TEHER/ELEKTRONIKA/@CSATORNA_FEKERO_BAL"));
            Assert.Equal("7", brake.GetValueAsString("MOTOR/ELEKTRONIKA/@CSATORNA_FEKERO"));
            Assert.Equal("Közép", brake.GetValueAsString("MOTOR/@OLDAL"));
            // Left 1 of the axle load meter survives the round trip even though the panel checks
            // above never read it.
            Assert.Equal("1", w.GetValueAsString("LOKALIS/MERES/VIZSGASOR/TENGELYTERHELES_MERO/ELEKTRONIKA/@CSATORNA_TALPERO_BAL"));
            Assert.Equal("2", w.GetValueAsString("LOKALIS/MERES/EMISSZIO/GAZELEMZO/LAMBDA_VISZONYSZAMOK/@BWCV"));
            Assert.Equal("Texa RC3", w.GetValueAsString("LOKALIS/MERES/EMISSZIO/OBFCM/@TIPUS"));
        }
    }
}
