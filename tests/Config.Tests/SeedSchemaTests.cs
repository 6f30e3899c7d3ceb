/*
 * Grows documents from the schemas seeded in the database. It loads the non-default KONFIG row and
 * validates it against the KONFIG schema, then adds a relay sequence row and fills in its
 * attributes from that schema. It then builds an empty worksheet and fills its VIZSGALAT element
 * from the MUNKALAP schema without the MERESEK part. Validate(null) has no event handler, so any
 * schema error throws and ends the test.
 */
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using EldaTo.DataBase;
using EldaTo.Xml;
using VelteRa3.Utility;
using VelteRa3.Worksheet;
using Xunit;
using BaseXServer = DataBase.Tests.BaseXServer;

namespace Config.Tests
{
    public class SeedSchemaTests : IClassFixture<BaseXServer>
    {
        [Fact]
        public void NewRelayRowAndNewWorksheetGetTheirNodesFromTheSeededSchemas()
        {
            IBaseX db = AT3DB_Access.OpenAT3DB("127.0.0.1");
            try
            {
                // As 018 ConfigProvider.LoadConfigFromDB, except that a validation error fails here.
                XmlExtendedDocument config = new XmlExtendedDocument();
                // [0] takes the first non-default KONFIG row; at least one must be seeded.
                config.LoadXml(db.QueryToXml("ROOT/KONFIG[@AZONOSITO != 'default']")[0].DocumentElement.OuterXml);
                // An empty target namespace is given, so the schema covers unqualified elements.
                config.Schemas.Add("", new XmlNodeReader(AT3DB_Access.GetAT3Schema(db, AT3DB_Table.Konfig)));
                config.Validate(null);
                config.GeneratePossibleNodes();

                // The three lines of 018 RelaySequenceButtons.AddLine.
                XmlNode inditas = config.SelectSingleNode("KONFIG/LOKALIS/MERES/VIZSGASOR/FEKPAD/SZEMELY/ELEKTRONIKA/RELE_SZEKVENCIAK/NORMAL/INDITAS");
                XmlExtendedElement sor = (XmlExtendedElement)config.CreateElement("SOR");
                inditas.AppendChild(sor);
                sor.AddPossibleNodes(true, true, false);
                // The attribute exists only if AddPossibleNodes created it; otherwise the name
                // indexer gives null and this line throws.
                sor.Attributes["INTERVALLUM"].Value = "1000";

                // The expected attributes are PARANCS, INTERVALLUM and RELE00 to RELE15, 18 in
                // all. Both lists are sorted, so attribute order doesn't matter.
                string[] expected = new[] { "PARANCS", "INTERVALLUM" }.Concat(Enumerable.Range(0, 16).Select(i => "RELE" + i.ToString("D2"))).ToArray();
                Assert.Equal(expected.OrderBy(n => n), sor.Attributes.Cast<XmlAttribute>().Select(a => a.Name).OrderBy(n => n));
                // Validating again shows that the added row and its values fit the schema.
                config.Validate(null);

                // As 011 WorksheetCollection.Add and 001 UIWorkSheetItem before the datasheet opens.
                XmlSchemaSet worksheetSchema = new XmlSchemaSet();
                worksheetSchema.Add("", new XmlNodeReader(AT3DB_Access.GetAT3Schema(db, AT3DB_Table.Munkalap)));
                Worksheetclass worksheet = new Worksheetclass { Schemas = worksheetSchema };
                // Every element along the path is created, so the VIZSGALAT looked up next exists.
                worksheet.AddNodeWithPath("MUNKALAP/VIZSGALATOK/VIZSGALAT/JARMU");
                XmlExtendedElement vizsgalat = (XmlExtendedElement)worksheet.SelectSingleNode("MUNKALAP/VIZSGALATOK/VIZSGALAT");
                vizsgalat.AddPossibleNodesWithoutMERESEK(true);

                // The samples reach attributes and nested elements in several branches, showing
                // the possible nodes go deep into the schema while MERESEK stays absent.
                foreach (string path in new[] { "JARMU/@RENDSZAM", "JARMU/@GYARTMANY_KOD", "JARMU/@EVJARAT", "JARMU/FEK/@UZEMI_FEK_KOD",
                    "JARMU/FEK/TENGELY/@FEKERO_FELOSZTAS", "JARMU/MOTOR/@UZEMANYAG_KOD", "TULAJDONOS/@IRANYITOSZAM",
                    "ADATOK/MUSZAKI_VIZSGA/ZOLDKARTYA/LESZABALYOZAS/LAMBDA/@MIN" })
                    Assert.NotNull(vizsgalat.SelectSingleNode(path));
                Assert.Null(vizsgalat.SelectSingleNode("MERESEK"));
            }
            finally
            {
                db.Close();
            }
        }
    }
}
