/*
 * Builds the XML inputs that the exam tests feed to the parsers: a worksheet wrapping one JARMU
 * element, the JARMU markup itself, a minimal brake-bench config, the seed database file, and a
 * dictionary installed on the shared ConfigProvider. Worksheet also switches the current thread to
 * hu-HU, which uses a comma as the decimal separator. That culture stays on the thread for
 * everything the test does afterwards.
 */
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using System.Xml;
using EldaTo.Xml;
using VelteRa3.Config;

namespace Exams.Tests
{
    /// <summary>Worksheets, config and dictionary as the exams read them; hu-HU as on the lane.</summary>
    static class Sheets
    {
        public static XmlExtendedDocument Worksheet(string jarmu, string adatok = "", string meresek = "")
        {
            // Set on every call rather than once, because tests build worksheets in any order and
            // the culture is kept by the thread after this method returns.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("hu-HU");
            var doc = new XmlExtendedDocument();
            // The strings are concatenated without escaping, so callers must pass well-formed
            // markup; adatok and meresek default to empty sections.
            doc.LoadXml("<MUNKALAP><VIZSGALATOK><VIZSGALAT>" + jarmu + "<ADATOK>" + adatok + "</ADATOK><MERESEK>" + meresek +
                        "</MERESEK></VIZSGALAT></VIZSGALATOK></MUNKALAP>");
            return doc;
        }

        /// <summary>
        /// kategoria, uzemanyag and kvo fill JARMUKATEGORIA_KOD, UZEMANYAG_KOD and
        /// KORNYEZETVEDELMI_OSZTALY_KOD. extra lands inside the JARMU start tag and fek inside the
        /// FEK start tag, so both must be attribute text. The two axles split FEKERO_FELOSZTAS 63
        /// and 37, and the car test reads 63 back as ffa1.
        /// </summary>
        public static string Jarmu(string kategoria, string uzemanyag, string kvo, string extra = "", string fek = "") =>
            "<JARMU RENDSZAM='ABC123' ALVAZSZAM='WVWZZZ1JZXW000001' JARMUKATEGORIA_KOD='" + kategoria + "' TENGELYSZAM='2' OSSZTOMEG='1750' " +
            "ELSO_NYILVANTARTASBA_VETEL='2010.05.01.' " + extra + ">" +
            "<FEK UZEMI_FEK_KOD='01901' FEKSZERVO_KOD='02101' ROGZITOFEK_KOD='02701' " + fek + ">" +
            "<TENGELY JELZES='A' KORMANYZOTT='true' HAJTOTT='true' FEKERO_FELOSZTAS='63' />" +
            "<TENGELY JELZES='B' DOBFEKES='true' ROGZITOFEKES='true' FEKERO_FELOSZTAS='37' /></FEK>" +
            "<MOTOR UTEMSZAM='4' UZEMANYAG_KOD='" + uzemanyag + "' KORNYEZETVEDELMI_OSZTALY_KOD='" + kvo + "' /></JARMU>";

        public static XmlExtendedDocument Xml(string xml)
        {
            var doc = new XmlExtendedDocument();
            doc.LoadXml(xml);
            return doc;
        }

        /// <summary>Brake tester settings of the car bench as Jarmu and the exams read them.</summary>
        public static XmlExtendedDocument Konfig(string szemely = "") => Xml(
            "<KONFIG><LOKALIS><GEP><FUNKCIOK/></GEP><MERES><VIZSGASOR><FEKPAD><CSUSZASI_IDO_MAX ERTEK='1.5'/>" +
            Pad("SZEMELY", szemely) + Pad("TEHER", "") + Pad("MOTOR", "") + "</FEKPAD></VIZSGASOR></MERES></LOKALIS></KONFIG>");

        /// <summary>
        /// Builds one bench section; only the SZEMELY bench gets the szemely text inside
        /// ELEKTRONIKA, while TEHER and MOTOR get nothing there.
        /// </summary>
        static string Pad(string nev, string elektronika) =>
            "<" + nev + "><MAHA ERTEK='false'/><LENYOMAS_MUKODES ERTEK='Záró'/><LENYOMAS_FIGYELES ERTEK='true'/><SEBESSEG ERTEK='2.7'/>" +
            "<KAMERA_TIPUS ERTEK='Web-kamera'/><ELEKTRONIKA><INVERTERES ERTEK='false'/>" + elektronika + "</ELEKTRONIKA></" + nev + ">";

        /// <summary>The seed database (database/AT3DB.xml) the lane starts from.</summary>
        public static XmlDocument Seed()
        {
            // Walks up from the test assembly's folder until one folder holds database/AT3DB.xml.
            // If no ancestor does, GetDirectoryName eventually returns null and Path.Combine
            // throws.
            string dir = Path.GetDirectoryName(typeof(Sheets).Assembly.Location);
            while (!File.Exists(Path.Combine(dir, "database", "AT3DB.xml")))
                dir = Path.GetDirectoryName(dir);
            var seed = new XmlDocument();
            seed.Load(Path.Combine(dir, "database", "AT3DB.xml"));
            return seed;
        }

        /// <summary>
        /// Gives ConfigProvider.Instance the dictionary only (it is otherwise built by the program
        /// start from the host and the database); null removes it again.
        /// </summary>
        public static void Szotar(XmlNode szotar)
        {
            ConfigProvider provider = null;
            if (szotar != null)
            {
                // No constructor runs, so Szotar is the only member set; every other member of
                // this provider keeps its default value.
                provider = (ConfigProvider)FormatterServices.GetUninitializedObject(typeof(ConfigProvider));
                // Xml re-parses the node's markup into a separate document, so later changes to
                // the seed document don't reach the provider.
                typeof(ConfigProvider).GetProperty("Szotar").SetValue(provider, Xml(szotar.OuterXml));
            }
            // Runs for null as well, so passing null replaces Instance with null and removes the
            // dictionary for every later reader.
            typeof(ConfigProvider).GetProperty("Instance", BindingFlags.Static | BindingFlags.Public).SetValue(null, provider);
        }
    }
}
