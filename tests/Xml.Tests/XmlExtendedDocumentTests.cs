/*
 * Loads small configuration documents against an inline schema of ERTEK settings and checks what
 * XmlExtendedDocument derives from it. This covers the possible child names, the default attribute
 * values and the filling in of missing nodes. LoadConfig adds the schema, validates while ignoring
 * errors, then generates the possible nodes, and each test reads the result through At.
 */
using System.Linq;
using System.Xml;
using EldaTo.Xml;
using Xunit;

namespace Xml.Tests
{
    public class XmlExtendedDocumentTests
    {
        // Shape of the AT3 config schema: setting elements carrying an ERTEK attribute with defaults.
        const string Xsd = @"<xs:schema xmlns:xs='http://www.w3.org/2001/XMLSchema'>
  <xs:complexType name='Bool'><xs:attribute name='ERTEK' type='xs:boolean' default='false'/></xs:complexType>
  <xs:complexType name='Fekpad'><xs:sequence>
    <xs:element name='X2' type='Bool'/>
    <xs:element name='BEFEKEZES_TIPUSA'><xs:complexType><xs:attribute name='ERTEK'><xs:simpleType>
      <xs:restriction base='xs:string'><xs:enumeration value='nyomatek'/><xs:enumeration value='sebesseg'/></xs:restriction>
    </xs:simpleType></xs:attribute></xs:complexType></xs:element>
    <xs:element name='ELEKTRONIKA'><xs:complexType><xs:sequence>
      <xs:element name='CSATORNA_FEKERO_BAL'><xs:complexType><xs:attribute name='ERTEK' type='xs:int' default='3'/></xs:complexType></xs:element>
      <xs:element name='INVERTER_FREKVENCIA'><xs:complexType><xs:attribute name='ERTEK'><xs:simpleType>
        <xs:restriction base='xs:decimal'><xs:minExclusive value='10'/><xs:maxInclusive value='60'/></xs:restriction>
      </xs:simpleType></xs:attribute></xs:complexType></xs:element>
    </xs:sequence></xs:complexType></xs:element>
  </xs:sequence></xs:complexType>
  <xs:element name='KONFIG'><xs:complexType><xs:sequence>
    <xs:element name='SZEMELY' type='Fekpad'/>
    <xs:element name='TEHER' type='Fekpad' minOccurs='0'/>
    <xs:element name='MERESEK' minOccurs='0'><xs:complexType><xs:sequence>
      <xs:element name='MERES' type='Bool' maxOccurs='unbounded'/></xs:sequence></xs:complexType></xs:element>
  </xs:sequence><xs:attribute name='AZONOSITO' type='xs:string' use='required'/></xs:complexType></xs:element>
</xs:schema>";

        // As 018 ConfigProvider.LoadConfigFromDB: load, add the AT3 schema, validate, generate nodes.
        static XmlExtendedDocument LoadConfig(string xml)
        {
            XmlDocument xsd = new XmlDocument();
            xsd.LoadXml(Xsd);
            XmlExtendedDocument config = new XmlExtendedDocument();
            config.LoadXml(xml);
            // The empty namespace matches the schema, which declares no target namespace.
            config.Schemas.Add("", new XmlNodeReader(xsd));
            // With a null handler, Validate throws on the first error. Swallowing it lets
            // GeneratePossibleNodes still run on invalid input, such as the deep-add test's
            // document without SZEMELY.
            try { config.Validate(null); } catch (System.Xml.Schema.XmlSchemaException) { } // only logged there
            config.GeneratePossibleNodes();
            return config;
        }

        /// <summary>
        /// A path with no match gives null. A matched node that is not an XmlExtendedElement throws
        /// InvalidCastException.
        /// </summary>
        static XmlExtendedElement At(XmlDocument doc, string path) => (XmlExtendedElement)doc.SelectSingleNode(path);

        [Fact]
        public void SampleDocumentGivesTheErtekDefaults()
        {
            XmlExtendedDocument config = LoadConfig(
                "<KONFIG AZONOSITO='x'><SZEMELY><X2/><BEFEKEZES_TIPUSA/><ELEKTRONIKA>" +
                "<CSATORNA_FEKERO_BAL ERTEK='5'/><INVERTER_FREKVENCIA/></ELEKTRONIKA></SZEMELY></KONFIG>");

            Assert.Equal(new[] { "KONFIG" }, config.PossibleSubElementNames);
            // The names follow the schema's sequence order and include the optional ones absent
            // from the document.
            Assert.Equal(new[] { "SZEMELY", "TEHER", "MERESEK" }, At(config, "KONFIG").PossibleSubElementNames);
            Assert.Equal("false", At(config, "KONFIG/SZEMELY/X2").AttributeDefaultValues["ERTEK"]);
            // The schema gives no default here; the expected value is the enumeration's first
            // member.
            Assert.Equal("nyomatek", At(config, "KONFIG/SZEMELY/BEFEKEZES_TIPUSA").AttributeDefaultValues["ERTEK"]);
            // The schema default 3 is returned even though the document sets 5.
            Assert.Equal("3", At(config, "KONFIG/SZEMELY/ELEKTRONIKA/CSATORNA_FEKERO_BAL").AttributeDefaultValues["ERTEK"]);
            decimal frekvencia = decimal.Parse(At(config, "KONFIG/SZEMELY/ELEKTRONIKA/INVERTER_FREKVENCIA").AttributeDefaultValues["ERTEK"],
                System.Globalization.CultureInfo.InvariantCulture);
            // INVERTER_FREKVENCIA has no default, only the range above 10 and up to 60, so the
            // test checks that the value falls in that range and is parsed as invariant.
            Assert.InRange(frekvencia, 10.001m, 60m);
        }

        [Fact]
        public void AddNodeWithPathOfOneStepTakesTheValue()
        {
            // A single-step path creates one element whose text is the given value written as a
            // string.
            Assert.Equal("5", new XmlExtendedDocument().AddNodeWithPath("MUNKALAP", 5).InnerText);
        }

        [Fact]
        public void DeepAddPossibleNodesFillsAPartialDocumentInSchemaOrder()
        {
            XmlExtendedDocument config = LoadConfig("<KONFIG AZONOSITO='x'><!-- lane 1 --><TEHER/></KONFIG>");

            ((XmlExtendedElement)config.DocumentElement).AddPossibleNodesWithoutMERESEK(true);

            // OfType skips the comment node. SZEMELY goes before the existing TEHER in schema
            // order, and MERESEK is not added.
            Assert.Equal(new[] { "SZEMELY", "TEHER" }, config.DocumentElement.ChildNodes.OfType<XmlElement>().Select(n => n.Name));
            // The deep fill reaches down into TEHER's ELEKTRONIKA and creates the ERTEK attribute
            // as well.
            Assert.NotNull(config.SelectSingleNode("KONFIG/TEHER/ELEKTRONIKA/INVERTER_FREKVENCIA/@ERTEK"));
        }
    }
}
