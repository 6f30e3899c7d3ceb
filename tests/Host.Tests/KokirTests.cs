using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using EldaTo.DataBase;
using VelteRa3.Utility;
using VelteRa3Host;
using Xunit;

namespace Host.Tests
{
    [Collection("Host")]
    public class KokirTests
    {
        readonly HostFixture fixture;

        public KokirTests(HostFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>The measurements the KÖKIR stand-in has received.</summary>
        XmlNodeList Uploads()
        {
            XmlDocument data = new XmlDocument();
            data.Load(Path.Combine(fixture.StandInState, "kokir.xml"));
            // Each kokirmeroxmlmereskeres element is one received measurement; the file is read
            // again on every call.
            return data.SelectNodes("KOKIR/meresek/kokirmeroxmlmereskeres");
        }

        static string OnTray(string ugyszam)
        {
            IBaseX db = HostFixture.Db();
            try
            {
                string[] ids = db.QueryToStr("data(ROOT/MUNKALAP[@KOKIR_UGYSZAM = '{0}']/@AZONOSITO)", ugyszam);
                // Only an ID that is also on the host's tray counts; the result is null when the
                // query returns nothing or no ID is on the tray.
                return ids == null ? null : ids.FirstOrDefault(id => DatabaseHost.stWorksheetIDCollection().Any(w => w.ID == id));
            }
            finally
            {
                db.Close();
            }
        }

        [Fact]
        public void PollingMakesWorksheetAndUploadWithoutFunction23IsRefused()
        {
            IBaseX db = HostFixture.Db();
            // Removes worksheets left by earlier runs so the poll creates the only worksheet with
            // this case number.
            db.Query("delete node ROOT/MUNKALAP[starts-with(@KOKIR_UGYSZAM, 'KK-2025-')]");
            // An older local dictionary is replaced by the KÖKIR one during the poll.
            db.Query("replace value of node ROOT/SZOTAR/@VERZIO with '2024.1'");
            wcfDatabase.KOKIR_MAXPOLLING_TIME = 1;
            try
            {
                new KokirModul(new SynchronizationContext());
                string id = null;
                // Each attempt forces a poll and then looks for the case on the tray, for up to 20
                // seconds in all; id keeps the match for the queries below.
                Assert.True(HostFixture.WaitFor(() => { DatabaseHost.stKOKIRListPolling(true); return (id = OnTray("KK-2025-000101")) != null; }));
                XmlDocument worksheet = db.QueryToXml("ROOT/MUNKALAP[@AZONOSITO = '{0}']", id)[0];
                Assert.Equal("1001", worksheet.SelectSingleNode("MUNKALAP/@FOGADASID").Value);
                XmlNode jarmu = worksheet.SelectSingleNode("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU");
                Assert.Equal("KKR101", jarmu.SelectSingleNode("@RENDSZAM").Value);
                Assert.Equal("1850", jarmu.SelectSingleNode("@OSSZTOMEG").Value);
                Assert.Equal(2, jarmu.SelectNodes("FEK/TENGELY").Count);
                Assert.Equal("true", jarmu.SelectSingleNode("FEK/TENGELY[@JELZES='B']/@ROGZITOFEKES").Value);
                Assert.Equal("2025.1", db.QueryToStr("data(ROOT/SZOTAR/@VERZIO)")[0]);

                // Adds a MERESEK block with one MERES to the last VIZSGALAT, so the worksheet has
                // a measurement to send.
                db.Query("insert node <MERESEK><MUSZAKI_VIZSGA><ZOLDKARTYA><MERES MERES_TIPUS=\"Hatósági\" MINOSITES=\"Alkalmas\" KELT=\"2025-06-02T10:00:00\" />" +
                    "</ZOLDKARTYA></MUSZAKI_VIZSGA></MERESEK> into ROOT/MUNKALAP[@AZONOSITO = '{0}']/VIZSGALATOK/VIZSGALAT[last()]", id);
                // The seed site has not bought function 23 (KÖKIR communication): nothing is sent.
                DatabaseHost.RaiseWorksheetToKOKIREvent(id);
                // The refusal is written to the worksheet asynchronously as a KOKIR_HIBA starting
                // with 'Nincs engedélyezve', so the test waits for it.
                Assert.True(HostFixture.WaitFor(() => db.QueryResultCount("ROOT/MUNKALAP[@AZONOSITO = '{0}' and starts-with(@KOKIR_HIBA, 'Nincs engedélyezve')]", id) == 1));
                Assert.Equal(0, Uploads().Count);
            }
            finally
            {
                // Clears every tray entry, not only this test's, and deletes the test's worksheets
                // so a rerun starts clean.
                foreach (VelteRa3Host.Worksheet worksheet in DatabaseHost.stWorksheetIDCollection())
                    DatabaseHost.stWorksheetIDRemove(worksheet.ID);
                db.Query("delete node ROOT/MUNKALAP[starts-with(@KOKIR_UGYSZAM, 'KK-2025-')]");
                db.Close();
            }
        }
    }
}
