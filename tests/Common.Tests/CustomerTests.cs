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
        static string Value(string name, string value) => $"<{name} ERTEK='{value}'/>";
        static string Channels(string left, string right, string kind = "FEKERO") =>
            $"<ELEKTRONIKA>{Value("CSATORNA_" + kind + "_BAL", left)}{Value("CSATORNA_" + kind + "_JOBB", right)}{Value("INVERTERES", "true")}</ELEKTRONIKA>";

        const string Global =
            "<GLOBALIS><CEG><ADATOK NEV='Teszt Kft.' IRSZ='1111' TELEPULES='Budapest' CIM='Fő utca 1.' /></CEG>" +
            "<FELHASZNALOK><FELHASZNALO LOGIN='vizsga' JELSZO='x' JOGSZINT='100' NEV='Vizsga Biztos' /></FELHASZNALOK></GLOBALIS>";

        [Fact]
        public void StationConfigReadAndWrittenKeepsSiteAndControllerPanelSettings()
        {
            Thread.CurrentThread.CurrentCulture = new CultureInfo("hu-HU");
            string config = "<KONFIG>" + Global + "<LOKALIS><GEP>" + Value("NEV", "Sor 1") +
                "<FUNKCIOK><FUNKCIO SORSZAM='0'/><FUNKCIO SORSZAM='21'/></FUNKCIOK></GEP>" +
                "<MERES><VIZSGASOR><FEKPAD>" +
                "<SZEMELY>" + Channels("3", "2") + Value("BEFEKEZES_TIPUSA", "Állógörgős, csak hajtott tengelyen") + "</SZEMELY>" +
                "<TEHER>" + Channels("4", "5") + "</TEHER>" +
                "<MOTOR>" + Value("OLDAL", "Közép") + "<ELEKTRONIKA>" + Value("CSATORNA_FEKERO", "7") + "</ELEKTRONIKA></MOTOR>" +
                "</FEKPAD><LENGPAD>" + Channels("0", "1", "TALPERO") + "</LENGPAD>" +
                "<TENGELYTERHELES_MERO>" + Channels("1", "0", "TALPERO") + "</TENGELYTERHELES_MERO>" +
                "</VIZSGASOR><EMISSZIO><GAZELEMZO><LAMBDA_VISZONYSZAMOK>" + Value("BWCV", "2") + "</LAMBDA_VISZONYSZAMOK></GAZELEMZO></EMISSZIO></MERES></LOKALIS></KONFIG>";
            var doc = new XmlDocument();
            doc.LoadXml(config);

            Customer customer = Customer.FromXml(doc.DocumentElement);
            Site site = customer.Sites.Single();
            var panel = site.Clients.Single().Settings.Devices.OfType<EldaToControllerPanel>().Single();
            Assert.True(panel.CarBrakeTesterSupported && panel.BikeBrakeTesterSupported && !panel.TruckBrakeTesterSupported);
            Assert.Equal(EldaToControllerPanelDriveMode.Inverter, panel.CarBrakeTesterDriveMode);
            Assert.Equal(EldaToControllerPanelChannels.ChannelPair23, panel.CarBrakeTesterChannels);
            Assert.True(panel.CarBrakeTesterSwapBrakePowers);
            Assert.Equal(BrakeTesterBrakingMode.StaticOnDrivenAxles, panel.CarBrakeTesterBrakingMode);
            Assert.Equal(Side.Center, panel.BikeBrakeTesterSide);
            Assert.Equal(EldaToControllerPanelChannels.ChannelPair67, panel.BikeBrakeTesterChannels);

            var written = new XmlDocument();
            written.LoadXml("<KONFIG/>");
            customer.ToXml(written.DocumentElement);

            XmlElement w = written.DocumentElement;
            Assert.Equal("Teszt Kft.", w.GetValueAsString("GLOBALIS/CEG/ADATOK/@NEV"));
            Assert.Equal("Vizsga Biztos", w.GetValueAsString("GLOBALIS/FELHASZNALOK/FELHASZNALO[@LOGIN='vizsga']/@NEV"));
            Assert.Equal(new[] { "0", "21" }, w.SelectNodes("LOKALIS/GEP/FUNKCIOK/FUNKCIO/@SORSZAM").Cast<XmlAttribute>().Select(a => a.Value));
            XmlElement brake = (XmlElement)w.SelectSingleNode("LOKALIS/MERES/VIZSGASOR/FEKPAD");
            Assert.Equal("true", brake.GetValueAsString("SZEMELY/ELEKTRONIKA/@INVERTERES"));
            Assert.Equal("3", brake.GetValueAsString("SZEMELY/ELEKTRONIKA/@CSATORNA_FEKERO_BAL"));
            Assert.Equal("2", brake.GetValueAsString("SZEMELY/ELEKTRONIKA/@CSATORNA_FEKERO_JOBB"));
            Assert.Equal("4", brake.GetValueAsString("TEHER/ELEKTRONIKA/@CSATORNA_FEKERO_BAL"));
            Assert.Equal("7", brake.GetValueAsString("MOTOR/ELEKTRONIKA/@CSATORNA_FEKERO"));
            Assert.Equal("Közép", brake.GetValueAsString("MOTOR/@OLDAL"));
            Assert.Equal("1", w.GetValueAsString("LOKALIS/MERES/VIZSGASOR/TENGELYTERHELES_MERO/ELEKTRONIKA/@CSATORNA_TALPERO_BAL"));
            Assert.Equal("2", w.GetValueAsString("LOKALIS/MERES/EMISSZIO/GAZELEMZO/LAMBDA_VISZONYSZAMOK/@BWCV"));
        }
    }
}
