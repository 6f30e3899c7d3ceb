/*
 * Reads one vehicle or inspection value at a time from a work-sheet XML document. Each VehicleData
 * value is mapped to an attribute path under the last VIZSGALAT element of MUNKALAP/VIZSGALATOK.
 * The attribute text is returned, and a labelled line is appended to a caller-held error string
 * when the value is absent. The caller can call CheckData for many fields with the same string and
 * show one combined list. The file also holds two WPF value converters: one swaps the decimal
 * separator, and one converts between a string and DateTime.
 */
using VelteRa.Common;
using EldaTo.Xml;
using System;
using System.Globalization;
using System.Windows.Data;

namespace VelteRa3.Exams
{
    public class MunkalapDataChecker
    {
        /// <summary>
        /// The document is held by reference and read on every call, so later changes to it show up
        /// in later checks.
        /// </summary>
        private XmlExtendedDocument xml;

        public MunkalapDataChecker(XmlExtendedDocument munkalapDoc)
        {
            this.xml = munkalapDoc;
        }

        /// <summary>
        /// errorString is passed by ref and only ever appended to, never cleared, so lines from
        /// several calls build up in it.
        /// </summary>
        public string CheckData(VehicleData data, ref string errorString)
        {
            string xPath = "";
            string myName = "", additional = "";
            // Each case sets an XPath relative to the last VIZSGALAT, a label for the error line,
            // and sometimes additional. A VehicleData not listed here leaves xPath empty, so no
            // error line can be added for it.
            switch (data)
            {
                case VehicleData.Rendszam:
                    xPath = "JARMU/@RENDSZAM";
                    myName = "rendszám";
                    break;
                case VehicleData.Alvazszam:
                    xPath = "JARMU/@ALVAZSZAM";
                    myName = "alvázszám";
                    break;
                case VehicleData.Gyartmany:
                    xPath = "JARMU/@GYARTMANY_KOD";
                    myName = "gyártmány";
                    break;
                case VehicleData.JarmuFajta:
                    xPath = "JARMU/@JARMUFAJTA_KOD";
                    myName = "járműfajta";
                    break;
                case VehicleData.JarmuKategoria:
                    xPath = "JARMU/@JARMUKATEGORIA_KOD";
                    myName = "járműkategória";
                    break;
                case VehicleData.TengelySzam:
                    xPath = "JARMU/@TENGELYSZAM";
                    myName = "tengelyszám";
                    // additional = "0" means a stored "0" counts as missing for this numeric
                    // field, so it returns "" and is reported.
                    additional = "0";
                    break;
                case VehicleData.Ossztomeg:
                    xPath = "JARMU/@OSSZTOMEG";
                    myName = "össztömeg";
                    additional = "0";
                    break;
                case VehicleData.UzemiFek:
                    xPath = "JARMU/FEK/@UZEMI_FEK_KOD";
                    myName = "üzemi fék";
                    break;
                case VehicleData.FekSzervo:
                    xPath = "JARMU/FEK/@FEKSZERVO_KOD";
                    myName = "fékszervó";
                    break;
                case VehicleData.RogzitoFek:
                    xPath = "JARMU/FEK/@ROGZITOFEK_KOD";
                    myName = "rögzítőfék";
                    break;
                case VehicleData.TervezesiNyomas:
                    xPath = "JARMU/FEK/@TERVEZESI_NYOMAS";
                    myName = "tervezési nyomás";
                    additional = "0";
                    break;
                case VehicleData.Lsze:
                    xPath = "JARMU/FEK/@LSZE";
                    myName = "előírt lefékezettségi százalék (üzemi fék)";
                    additional = "0";
                    break;
                case VehicleData.LszeRogzito:
                    xPath = "JARMU/FEK/@LSZE_ROGZ";
                    myName = "előírt lefékezettségi százalék (rögzítőfék)";
                    additional = "0";
                    break;
                case VehicleData.Ae:
                    xPath = "JARMU/FEK/@AE";
                    myName = "előírt lassulás (üzemi fék)";
                    additional = "0";
                    break;
                case VehicleData.AeRogzito:
                    xPath = "JARMU/FEK/@AE_ROGZ";
                    myName = "előírt lassulás (rögzítőfék)";
                    additional = "0";
                    break;
                case VehicleData.Ktd:
                    xPath = "JARMU/FEK/@KT_DOBFEK";
                    myName = "korrekciós tényező (dobfék)";
                    additional = "0";
                    break;
                case VehicleData.Ktt:
                    xPath = "JARMU/FEK/@KT_TARCSAFEK";
                    myName = "korrekciós tényező (tárcsafék)";
                    additional = "0";
                    break;
                case VehicleData.Ffa1:
                    // The Ffa cases pick the axle by its JELZES letter, A to E. An axle with no
                    // matching TENGELY element is reported as missing.
                    xPath = "JARMU/FEK/TENGELY[@JELZES='A']/@FEKERO_FELOSZTAS";
                    myName = "'A' tengely fékerő felosztás";
                    additional = "0";
                    break;
                case VehicleData.Ffa2:
                    xPath = "JARMU/FEK/TENGELY[@JELZES='B']/@FEKERO_FELOSZTAS";
                    myName = "'B' tengely fékerő felosztás";
                    additional = "0";
                    break;
                case VehicleData.Ffa3:
                    xPath = "JARMU/FEK/TENGELY[@JELZES='C']/@FEKERO_FELOSZTAS";
                    myName = "'C' tengely fékerő felosztás";
                    additional = "0";
                    break;
                case VehicleData.Ffa4:
                    xPath = "JARMU/FEK/TENGELY[@JELZES='D']/@FEKERO_FELOSZTAS";
                    myName = "'D' tengely fékerő felosztás";
                    additional = "0";
                    break;
                case VehicleData.Ffa5:
                    xPath = "JARMU/FEK/TENGELY[@JELZES='E']/@FEKERO_FELOSZTAS";
                    myName = "'E' tengely fékerő felosztás";
                    additional = "0";
                    break;
                case VehicleData.KornyezetvedelmiOsztaly:
                    xPath = "JARMU/MOTOR/@KORNYEZETVEDELMI_OSZTALY_KOD";
                    myName = "környezetvédelmi osztály";
                    break;
                case VehicleData.NincsKommunikacio:
                    xPath = "JARMU/MOTOR/@NINCS_KOMMUNIKACIO";
                    // The label is empty, so a missing value returns "" but never adds an error
                    // line.
                    myName = "";
                    break;
                case VehicleData.Uzemanyag:
                    xPath = "JARMU/MOTOR/@UZEMANYAG_KOD";
                    myName = "üzemanyag";
                    break;
                case VehicleData.FordulatszamAlapMin:
                    // These speed, CO, lambda, smoke and timing limits are read from
                    // ADATOK/MUSZAKI_VIZSGA/ZOLDKARTYA rather than from JARMU.
                    xPath = "ADATOK/MUSZAKI_VIZSGA/ZOLDKARTYA/ALAPJARAT/FORDULATSZAM/@MIN";
                    myName = "alapjárati fordulatszám minimum";
                    additional = "0";
                    break;
                case VehicleData.FordulatszamAlapMax:
                    xPath = "ADATOK/MUSZAKI_VIZSGA/ZOLDKARTYA/ALAPJARAT/FORDULATSZAM/@MAX";
                    myName = "alapjárati fordulatszám maximum";
                    additional = "0";
                    break;
                case VehicleData.FordulatszamLeszabMin:
                    xPath = "ADATOK/MUSZAKI_VIZSGA/ZOLDKARTYA/LESZABALYOZAS/FORDULATSZAM/@MIN";
                    myName = "emelt üresjárati/leszabályozási fordulatszám minimum";
                    additional = "0";
                    break;
                case VehicleData.FordulatszamLeszabMax:
                    xPath = "ADATOK/MUSZAKI_VIZSGA/ZOLDKARTYA/LESZABALYOZAS/FORDULATSZAM/@MAX";
                    myName = "emelt üresjárati/leszabályozási fordulatszám maximum";
                    additional = "0";
                    break;
                case VehicleData.ElsoForgalombaHelyezes:
                    // The date comes back as raw attribute text. Parsing it is left to callers,
                    // for example DateStringConverter.
                    xPath = "JARMU/@ELSO_NYILVANTARTASBA_VETEL";
                    myName = "első nyilvántartásba vétel dátuma";
                    break;
                case VehicleData.Utemszam:
                    xPath = "JARMU/MOTOR/@UTEMSZAM";
                    myName = "ütemszám";
                    break;
                case VehicleData.COalapMax:
                    // The CO, lambda and smoke limits have no additional value, so a stored "0" is
                    // returned as a real value and not reported.
                    xPath = "ADATOK/MUSZAKI_VIZSGA/ZOLDKARTYA/ALAPJARAT/CO/@MAX";
                    myName = "alapjárati CO maximum";
                    break;
                case VehicleData.COleszabMax:
                    xPath = "ADATOK/MUSZAKI_VIZSGA/ZOLDKARTYA/LESZABALYOZAS/CO/@MAX";
                    myName = "emelt üresjárati CO maximum";
                    break;
                case VehicleData.LambdaLeszabMin:
                    xPath = "ADATOK/MUSZAKI_VIZSGA/ZOLDKARTYA/LESZABALYOZAS/LAMBDA/@MIN";
                    myName = "emelt üresjárati lambda minimum";
                    break;
                case VehicleData.LambdaLeszabMax:
                    xPath = "ADATOK/MUSZAKI_VIZSGA/ZOLDKARTYA/LESZABALYOZAS/LAMBDA/@MAX";
                    myName = "emelt üresjárati lambda maximum";
                    break;
                case VehicleData.Kmax:
                    xPath = "ADATOK/MUSZAKI_VIZSGA/ZOLDKARTYA/LESZABALYOZAS/FUSTOLES/@MAX";
                    myName = "füstölés maximum";
                    break;
                case VehicleData.TgyMax:
                    xPath = "ADATOK/MUSZAKI_VIZSGA/ZOLDKARTYA/LESZABALYOZAS/GYORSITASI_IDO/@MAX";
                    myName = "gyorsítási idő maximum";
                    additional = "0";
                    break;
                case VehicleData.TxMin:
                    xPath = "ADATOK/MUSZAKI_VIZSGA/ZOLDKARTYA/LESZABALYOZAS/TARTASI_IDO/@MIN";
                    myName = "tartási idő minimum";
                    additional = "0";
                    break;
                case VehicleData.Modusz:
                    xPath = "ADATOK/MUSZAKI_VIZSGA/ZOLDKARTYA/@MODUSZ";
                    myName = "módusz";
                    break;
                case VehicleData.Szonda:
                    xPath = "ADATOK/MUSZAKI_VIZSGA/ZOLDKARTYA/@SZONDA";
                    myName = "szonda";
                    break;
            }
            string actual = "";
            try
            {
                // [last()] chooses the most recent VIZSGALAT when the work sheet holds several,
                // and earlier ones are ignored.
                var xn = this.xml.SelectSingleNode("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/" + xPath);
                // Only an attribute match is used. A missing node, or a path that matches an
                // element, gives "".
                if (xn != null && xn is System.Xml.XmlAttribute)
                    actual = xn.Value;
                else
                    actual = "";
                // This is an exact string match, so "0.0" or " 0" still counts as a present value.
                if (additional != "" && actual == additional)
                    actual = "";
            }
            catch
            {
                actual = "";
            }
            // An error line is added only when the value is empty, a path was set and the field
            // has a label. For example, a missing plate number adds "  - rendszám" followed by
            // "\n\r".
            if (actual == "" && xPath != "" && myName != "")
                errorString += "  - " + myName + "\n\r";
            return actual;
        }
    }

    /// <summary>
    /// Converts between period and comma decimal notation for display. The culture argument is not
    /// used.
    /// </summary>
    public class FloatStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null)
            {
                // Every period is replaced, so "4.5" is shown as "4,5". A value that is not a
                // string throws InvalidCastException.
                string newName = ((string)value).Replace('.', ',');
                return newName;
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null)
            {
                // The reverse swap turns every comma into a period, so "4,5" goes back as "4.5".
                string newName = ((string)value).Replace(',', '.');
                return newName;
            }
            return null;
        }
    }

    public class DateStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            DateTime dt;
            // TryParse without a culture argument uses the current thread culture. Unparsable
            // text, non-strings and null all give null instead of an exception.
            if (value != null && value is string && DateTime.TryParse((string)value, out dt))
            {
                return dt;
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null && value is DateTime)
            {
                // The output is a fixed invariant pattern to the second. Fractional seconds and
                // any time-zone offset or Kind are dropped.
                string s = ((DateTime)value).ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
                return s;
            }
            return null;
        }
    }
}
