using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Xml;
using EldaTo.DataBase;
using EldaTo.Log;
using VelteRa3Host;
using Xunit;

namespace Host.Tests
{
    [Collection("Host")]
    public class ConfigTests
    {
        readonly HostFixture fixture;

        public ConfigTests(HostFixture fixture)
        {
            this.fixture = fixture;
        }

        static XmlDocument Xml(string xml)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            return doc;
        }

        [Fact]
        public void SchemaUpdateMergesDefaultButNotSiteListsOrPurchasedFunctions()
        {
            // The site config has its own user, an empty FUNKCIOK, a resource function 0 and a
            // comment; the default brings new keys, another user, another function and a changed
            // GEP.
            XmlDocument site = Xml("<KONFIG AZONOSITO='1'><GLOBALIS><KOKIR><!-- helyi --><AUTO_POLLING ERTEK='true'/></KOKIR><FUNKCIOK/>" +
                "<FELHASZNALOK><FELHASZNALO LOGIN='vizsgalo'/></FELHASZNALOK></GLOBALIS><LOKALIS><GEP/></LOKALIS>" +
                "<EROFORRASOK><FUNKCIOK><FUNKCIO SORSZAM='0'/></FUNKCIOK></EROFORRASOK></KONFIG>");
            frmMain.MergeDefaultConfig(Xml("<KONFIG AZONOSITO='default'><GLOBALIS><!-- alap --><KOKIR><AUTO_POLLING ERTEK='false'/><UJ ERTEK='1'/></KOKIR>" +
                "<FUNKCIOK><FUNKCIO SORSZAM='23'/></FUNKCIOK><FELHASZNALOK><FELHASZNALO LOGIN='admin'/></FELHASZNALOK></GLOBALIS>" +
                "<LOKALIS><GEP><NEV ERTEK='Új'/></GEP></LOKALIS><EROFORRASOK><FUNKCIOK><FUNKCIO SORSZAM='23' NEV='KÖKIR'/></FUNKCIOK></EROFORRASOK></KONFIG>"), site);

            // Expected merge: site values win and missing default leaves such as UJ are added.
            // GLOBALIS FUNKCIOK, FELHASZNALOK and LOKALIS GEP take nothing from the default, while
            // EROFORRASOK FUNKCIOK takes the default's list in place of the site's.
            Assert.Equal("1", site.SelectSingleNode("KONFIG/@AZONOSITO").Value);
            Assert.Equal("true", site.SelectSingleNode("KONFIG/GLOBALIS/KOKIR/AUTO_POLLING/@ERTEK").Value);
            Assert.Equal("1", site.SelectSingleNode("KONFIG/GLOBALIS/KOKIR/UJ/@ERTEK").Value);
            Assert.Null(site.SelectSingleNode("KONFIG/GLOBALIS/FUNKCIOK/FUNKCIO"));
            Assert.Equal("vizsgalo", site.SelectSingleNode("KONFIG/GLOBALIS/FELHASZNALOK/FELHASZNALO/@LOGIN").Value);
            Assert.Single(site.SelectNodes("KONFIG/GLOBALIS/FELHASZNALOK/FELHASZNALO"));
            Assert.Null(site.SelectSingleNode("KONFIG/LOKALIS/GEP/NEV"));
            Assert.Equal("KÖKIR", site.SelectSingleNode("KONFIG/EROFORRASOK/FUNKCIOK/FUNKCIO[@SORSZAM='23']/@NEV").Value);
            Assert.Null(site.SelectSingleNode("KONFIG/EROFORRASOK/FUNKCIOK/FUNKCIO[@SORSZAM='0']"));
        }

        [Fact]
        public void SyncUploadsLocallyEditedConfigAndTakesTheServiceVersion()
        {
            // Matches the VERZIO of every non-default KONFIG; data(...)[0] reads the first one.
            const string version = "ROOT/KONFIG[@AZONOSITO != 'default']/@VERZIO";
            IBaseX db = HostFixture.Db();
            string before = db.QueryToStr("data(" + version + ")")[0];
            // Setting the version to -1 is how the test makes the config count as locally edited,
            // which SyncConfig must then upload.
            db.Query("replace value of node " + version + " with '-1'");
            try
            {
                frmMain.SyncConfig();
                string stored = File.ReadAllText(Path.Combine(fixture.StandInState, "config.xml"));
                Assert.Contains("<CONFIG VERSION=\"1\"", stored);
                Assert.Equal("1", db.QueryToStr("data(" + version + ")")[0]);

                // Nothing newer on the service: the database keeps its config.
                frmMain.SyncConfig();
                Assert.Equal("1", db.QueryToStr("data(" + version + ")")[0]);
            }
            finally
            {
                // Puts the original version back so later tests see the seed state; it goes in as
                // a format argument.
                db.Query("replace value of node " + version + " with '{0}'", before);
                db.Close();
            }
        }

        [Fact]
        public void UpdateCheckFindsNoNewerVersion()
        {
            List<string> messages = new List<string>();
            System.EventHandler<LogEventArgs> logged = (sender, e) => { lock (messages) messages.Add(e.Log.Message); };
            Log.Instance.PublicLogMessageSent += logged;
            bool finished = false;
            try
            {
                // The callback sets finished, and the test expects it not to be called when the
                // server has nothing newer.
                UpdateModule update = new UpdateModule("", () => finished = true, new SynchronizationContext());
                // The check runs on the host's own threads, so the test waits up to 20 seconds for
                // IsUpdateRuning to turn false before reading the collected messages.
                Assert.True(HostFixture.WaitFor(() => !update.IsUpdateRuning));
                lock (messages)
                    Assert.Contains("[Nincs újabb program verzió a szerveren.]", messages);
                Assert.False(finished);
            }
            finally
            {
                // Unsubscribes so the handler stops collecting messages from later tests.
                Log.Instance.PublicLogMessageSent -= logged;
            }
        }
    }
}
