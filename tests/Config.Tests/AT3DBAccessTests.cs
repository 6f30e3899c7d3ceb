/*
 * Checks the AT3DB access helpers against the BaseX server that the BaseXServer fixture starts
 * once for the class. The first test checks that a new worksheet ID is one above the numerically
 * largest existing ID. The second checks that the stored schemas load and that a schema can be
 * written back unchanged. Each test opens its own session on the local address and closes it in a
 * finally block, so a failed assertion still releases the connection.
 */
using System.Linq;
using EldaTo.DataBase;
using VelteRa3.Utility;
using Xunit;
using BaseXServer = DataBase.Tests.BaseXServer;

namespace Config.Tests
{
    public class AT3DBAccessTests : IClassFixture<BaseXServer>
    {
        [Fact]
        public void NewWorksheetIDIsNumericMaxPlusOne()
        {
            IBaseX db = AT3DB_Access.OpenAT3DB("127.0.0.1");
            try
            {
                // Compared as text, "999999999" would beat "1000000000".
                db.Query("insert nodes (<MUNKALAP AZONOSITO=\"999999999\"/>, <MUNKALAP AZONOSITO=\"1000000000\"/>) into ROOT");
                // The expected value parses every AZONOSITO as int, so 1000000000 is the maximum
                // and 1000000001 is expected. Any non-numeric ID in the database would make
                // int.Parse throw here.
                int max = db.QueryToStr("data(ROOT/MUNKALAP/@AZONOSITO)").Select(int.Parse).Max();
                Assert.Equal(max + 1, AT3DB_Access.GenerateNewWorksheetID(db));
            }
            finally
            {
                // Both inserted rows are deleted by their ID values, so later runs and other tests
                // see only the seeded data.
                db.Query("delete nodes ROOT/MUNKALAP[@AZONOSITO = ('999999999', '1000000000')]");
                db.Close();
            }
        }

        [Fact]
        public void SeededSchemaLoadsAndRoundTrips()
        {
            IBaseX db = AT3DB_Access.OpenAT3DB("127.0.0.1");
            try
            {
                var konfig = AT3DB_Access.GetAT3Schema(db, AT3DB_Table.Konfig);
                // local-name() matches the top-level element declaration whatever namespace prefix
                // the schema uses.
                Assert.Equal("KONFIG", konfig.SelectSingleNode("*/*[local-name() = 'element']/@name").Value);
                Assert.NotNull(AT3DB_Access.GetAT3Schema(db, AT3DB_Table.Munkalap));

                // KAT is a table nothing else reads, so the round trip disturbs no other test.
                Assert.True(AT3DB_Access.SetAT3Schema(db, AT3DB_Table.Kat, konfig));
                // Equal OuterXml shows the stored schema comes back textually identical to what
                // was written.
                Assert.Equal(konfig.OuterXml, AT3DB_Access.GetAT3Schema(db, AT3DB_Table.Kat).OuterXml);
            }
            finally
            {
                db.Close();
            }
        }
    }
}
