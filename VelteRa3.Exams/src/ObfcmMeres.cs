/*
 * Implements an exam that reads OBFCM data for the vehicle on the worksheet and records the result
 * in that worksheet. MeasureStartable reads the reader type, port and baud from the config into
 * instance fields, and Measure depends on those fields to choose between a live device reading and
 * an import from exported files. Both measurement paths write the same MERES element under the
 * last VIZSGALAT and return null instead of the worksheet when no usable result came back.
 * ExceptionToString formats an exception chain as indented text.
 */
using VelteRa.Exams;
using EldaTo.Devices;
using System;
using System.Collections.Generic;
using System.Linq;
using VelteRa.Common;
using EldaTo.Toolbox;
using System.Xml;
using System.Diagnostics;
using EldaTo.Hardware;
using EldaTo.DataBase;
using System.IO;
using VelteRa3.Utility;

namespace VelteRa3.Exams
{
    using EldaTo.Xml;

    public class ObfcmMeres : IExam
    {
		#region ObdIf
		static string ExeDir = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);
        static string TmpDir = ExeDir + @"\temp";

        static readonly byte[] VIPsGetIt = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
        static string IamVIP
        {
            get
            {
                string ret = "";

                foreach (byte b in VIPsGetIt)
                    ret += (char)(Util.RotateLeft((byte)b, (ret.Length + 1) * 3) ^ 0xAA);


                return ret;
            }
        }

        /// <summary>
        /// Set only by MeasureStartable, and only when the configured type text matches; it is
        /// never reset to None there, so a match from an earlier call remains if a later config
        /// names no recognized reader.
        /// </summary>
        ObfcmType obdType = ObfcmType.None;
        /// <summary>
        /// Filled from config by MeasureStartable together with baud; a missing or unparsable entry
        /// leaves the previous value, which is null for port and 0 for baud until first set.
        /// </summary>
        string port;
        int baud;
		#endregion ObdIf

		public string MeasureName()
        {
            return "OBFCM-kiolvasás";
        }
        public int RequiredAccessLevel()
        {
            return 50;
        }
        public Dictionary<string, UserControlWithXml> DataSheet()
        {
            return new Dictionary<string, UserControlWithXml>
            {
                { "Tulajdonos adatai", new UIOwnerData() }, 
                { "Jármű adatai", new UIVehicleData() }, 
            };
        }
        /// <summary>
        /// Each listed worksheet field is checked in turn, and MunkalapDataChecker appends its
        /// messages to returntext through the ref parameter, so the text starts empty and grows
        /// only from those checks.
        /// </summary>
        public string DataIsValid(XmlExtendedDocument workSheet)
        {
            string returntext = "";

            var wsdc = new MunkalapDataChecker(workSheet);

            foreach (var data in new[] { VehicleData.OwnerName, VehicleData.OwnerAddress, VehicleData.OwnerType, VehicleData.Alvazszam, VehicleData.Comment })
                wsdc.CheckData(data, ref returntext);

            return returntext;
        }
        public string MeasureStartable(XmlExtendedDocument workSheet, XmlExtendedDocument config)
        {
            string obdType_s = null;
            // Each config read sits in its own try because SelectSingleNode yields null for a
            // missing node and reading Value then throws; the swallowed exception leaves the
            // variable or field unchanged, and Convert.ToInt32 on a non-numeric baud fails the
            // same way.
            try { obdType_s = config.SelectSingleNode("KONFIG/LOKALIS/MERES/EMISSZIO/OBFCM/TIPUS/@ERTEK").Value; } catch { }
            try { port = config.SelectSingleNode("KONFIG/LOKALIS/MERES/EMISSZIO/OBFCM/COM_PORT/@ERTEK").Value; } catch { }
            try { baud = Convert.ToInt32(config.SelectSingleNode("KONFIG/LOKALIS/MERES/EMISSZIO/OBFCM/BAUD/@ERTEK").Value); } catch { }
            if (obdType_s == null) obdType_s = "";
            // cap4220 must be tested before the general cap match, because "cap4220" also contains
            // "cap". For example "Capelec CAP4250" lowercases to text containing "cap" but not
            // "cap4220", so it maps to CapelecCAP4250orNewer.
            if (obdType_s.ToLower().Contains("cap4220")) obdType = ObfcmType.CapelecCAP4220orOlder;
            else if (obdType_s.ToLower().Contains("cap")) obdType = ObfcmType.CapelecCAP4250orNewer;
            else if (obdType_s.ToLower().Contains("eldato")) obdType = ObfcmType.EldaToOBD;
            else if (obdType_s.ToLower().Contains("texa")) obdType = ObfcmType.TexaRc3;
            else if (obdType_s.ToLower().Contains("ixdalin")) obdType = ObfcmType.IxdalinEsiTronic;


            // Problems are joined with CRLF, the separator added only before the second and later
            // ones; an empty return means the exam can start. With an unknown type and baud 0 the
            // text has two lines.
            string errtext = "";
            if(obdType == ObfcmType.None)
            {
                errtext += (errtext == "" ? "" : "\r\n") + "ismeretlen, vagy nem támogatott OBD olvasó (" + obdType_s + ").";
            }
            if (string.IsNullOrWhiteSpace(port))
            {
                errtext += (errtext == "" ? "" : "\r\n") + "ismeretlen port (" + port + ").";
            }
            if (baud == 0)
            {
                errtext += (errtext == "" ? "" : "\r\n") + "ismeretlen baud ráta (" + baud.ToString() + ").";
            }

            return errtext;
        }
        /// <summary>
        /// MeasureStartable must run first, because it sets obdType, port and baud. Ixdalin readers
        /// are imported from exported files, and every other type is read live.
        /// </summary>
        public XmlExtendedDocument Measure(XmlExtendedDocument workSheet, XmlExtendedDocument config, XmlExtendedDocument szotar)
        {
            if (obdType == ObfcmType.IxdalinEsiTronic) return MeasureIxdalin(workSheet, config, szotar);

            return MeasureNew(workSheet, config, szotar);
        }

        XmlExtendedDocument MeasureNew(XmlExtendedDocument workSheet, XmlExtendedDocument config, XmlExtendedDocument szotar)
        {
            // The vehicle comes from the JARMU element of the last VIZSGALAT, the same examination
            // the result is later written under.
            var v = Vehicle.FromXml(workSheet.SelectSingleNode("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU") as XmlElement);
		    
            // The local shadows the field and receives only the four live reader types; any other
            // field value, Ixdalin included, leaves it None when passed to ObfcmExam.
            ObfcmType obdType = ObfcmType.None;

            switch (this.obdType)
            {
                case ObfcmType.CapelecCAP4220orOlder: obdType = ObfcmType.CapelecCAP4220orOlder; break;
                case ObfcmType.CapelecCAP4250orNewer: obdType = ObfcmType.CapelecCAP4250orNewer; break;
                case ObfcmType.EldaToOBD: obdType = ObfcmType.EldaToOBD; break;
                case ObfcmType.TexaRc3: obdType = ObfcmType.TexaRc3; break;
			}

            ObfcmExam exam = new ObfcmExam(v, obdType, port, baud);
            try
            {
            exam.Start();

            // A null Result, or one that is not an ObfcmResult, makes the method return null in
            // place of the worksheet, so callers must test the return value for null.
            if (exam.Result != null)
            {
                var result = exam.Result as ObfcmResult;
                if (result != null)
                {
                    PhotoDateFormat idoFormatum = PhotoDateFormat.None;
                    // Only the exact text "Dátum és idő" gives a timestamp with time of day; "Csak
                    // dátum", any other value and a missing setting all take the date-only branch.
                    switch (config.GetValueAsString("KONFIG/GLOBALIS/KOKIR/ORAPERC_BEKAPCSOL/@ERTEK"))
                    {
                        case "Csak dátum": idoFormatum = PhotoDateFormat.DateOnly; break;
                        case "Dátum és idő": idoFormatum = PhotoDateFormat.DateAndTime; break;
                    }

                    XmlExtendedElement merNode = workSheet.AddNodeWithPath("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/MERESEK/MUSZAKI_VIZSGA/OBFCM/MERES[new()]") as XmlExtendedElement;
                    merNode.AddNodeWithPath("@MERES_TIPUS", "Nem hatósági");
                    merNode.AddNodeWithPath("@MINOSITES", "Alkalmas");
                    if (idoFormatum == PhotoDateFormat.DateAndTime)
                        XmlUtil.AddAttribute(merNode, "KELT", DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss", System.Globalization.CultureInfo.InvariantCulture));
					else
                        XmlUtil.AddAttribute(merNode, "KELT", DateTime.Now.ToString("yyyy-MM-dd"));

                    merNode.AddNodeWithPath("@SIKERES", (result.Successful ? "true" : "false"));
                    // Electric maps to Elektromos, PluginHybrid to Plugin, and every other dataset
                    // value to Hagyományos.
                    merNode.AddNodeWithPath("@ADATCSOMAG", (result.Dataset == ObfcmDataset.Electric ? "Elektromos" : (result.Dataset == ObfcmDataset.PluginHybrid ? "Plugin" : "Hagyományos")));
                    merNode.AddNodeWithPath("@VIN", result.VIN ?? "");

                    merNode.AddNodeWithPath("@KM_OSSZ", result.KmSum);
                    merNode.AddNodeWithPath("@LITER_OSSZ", result.LiterSum);
                    merNode.AddNodeWithPath("@KM_MERIT_BE", result.KmDischargeEngineOn);
                    merNode.AddNodeWithPath("@KM_MERIT_KI", result.KmDischargeEngineOff);
                    merNode.AddNodeWithPath("@LITER_MERIT", result.LiterDischarge);
                    merNode.AddNodeWithPath("@KM_TOLT", result.KmCharge);
                    merNode.AddNodeWithPath("@LITER_TOLT", result.LiterCharge);
                    merNode.AddNodeWithPath("@KWH_OSSZ", result.KWhSum);
                }
                else
                {
                    workSheet = null; // Hiba
                }
            }
            else
            {
                workSheet = null; // Hiba
            }

            }
            finally
            {
                // Dispose runs on normal completion and also when Start or the worksheet writes
                // throw.
                exam.Dispose();
            }
            return workSheet;
        }

        XmlExtendedDocument MeasureIxdalin(XmlExtendedDocument workSheet, XmlExtendedDocument config, XmlExtendedDocument szotar)
        {
            var v = Vehicle.FromXml(workSheet.SelectSingleNode("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/JARMU") as XmlElement);

            // Unlike the config reads in MeasureStartable this one has no try, so the MAPPA_XNET
            // node must exist; a value that is not an existing folder is replaced by App.TmpDir.
            string inputXmlPath = config.SelectSingleNode("KONFIG/LOKALIS/MERES/EMISSZIO/MAPPA_XNET/@ERTEK").Value;
            if (!Directory.Exists(inputXmlPath)) inputXmlPath = App.TmpDir;

            // The importer takes the vehicle and the folder, and its result is written exactly as
            // in MeasureNew, so any change to the MERES attributes has to be made in both methods.
            IxdalinObfcmImport exam = new IxdalinObfcmImport(v, inputXmlPath);
            try
            {
            exam.Start();

            if (exam.Result != null)
            {
                var result = exam.Result as ObfcmResult;
                if (result != null)
                {
                    PhotoDateFormat idoFormatum = PhotoDateFormat.None;
                    switch (config.GetValueAsString("KONFIG/GLOBALIS/KOKIR/ORAPERC_BEKAPCSOL/@ERTEK"))
                    {
                        case "Csak dátum": idoFormatum = PhotoDateFormat.DateOnly; break;
                        case "Dátum és idő": idoFormatum = PhotoDateFormat.DateAndTime; break;
                    }

                    XmlExtendedElement merNode = workSheet.AddNodeWithPath("MUNKALAP/VIZSGALATOK/VIZSGALAT[last()]/MERESEK/MUSZAKI_VIZSGA/OBFCM/MERES[new()]") as XmlExtendedElement;
                    merNode.AddNodeWithPath("@MERES_TIPUS", "Nem hatósági");
                    merNode.AddNodeWithPath("@MINOSITES", "Alkalmas");
                    if (idoFormatum == PhotoDateFormat.DateAndTime)
                        XmlUtil.AddAttribute(merNode, "KELT", DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss", System.Globalization.CultureInfo.InvariantCulture));
                    else
                        XmlUtil.AddAttribute(merNode, "KELT", DateTime.Now.ToString("yyyy-MM-dd"));

                    merNode.AddNodeWithPath("@SIKERES", (result.Successful ? "true" : "false"));
                    merNode.AddNodeWithPath("@ADATCSOMAG", (result.Dataset == ObfcmDataset.Electric ? "Elektromos" : (result.Dataset == ObfcmDataset.PluginHybrid ? "Plugin" : "Hagyományos")));
                    merNode.AddNodeWithPath("@VIN", result.VIN ?? "");

                    merNode.AddNodeWithPath("@KM_OSSZ", result.KmSum);
                    merNode.AddNodeWithPath("@LITER_OSSZ", result.LiterSum);
                    merNode.AddNodeWithPath("@KM_MERIT_BE", result.KmDischargeEngineOn);
                    merNode.AddNodeWithPath("@KM_MERIT_KI", result.KmDischargeEngineOff);
                    merNode.AddNodeWithPath("@LITER_MERIT", result.LiterDischarge);
                    merNode.AddNodeWithPath("@KM_TOLT", result.KmCharge);
                    merNode.AddNodeWithPath("@LITER_TOLT", result.LiterCharge);
                    merNode.AddNodeWithPath("@KWH_OSSZ", result.KWhSum);
                }
                else
                {
                    workSheet = null; // Hiba
                }
            }
            else
            {
                workSheet = null; // Hiba
            }

            }
            finally
            {
                exam.Dispose();
            }
            return workSheet;
        }

        /// <summary>
        /// Builds an indented report: message and source, then the stack trace with its localized
        /// frame prefix rewritten, then the inner exception appended recursively with seven more
        /// spaces of indent, so a third level in the chain starts at fourteen spaces.
        /// </summary>
        static string ExceptionToString(Exception e, string indent = "")
        {
            string ret = indent + "Message: " + e.Message.Trim('\r', '\n');
            ret += "\r\n" + indent + "Source: " + e.Source.Trim('\r', '\n');
            string stackText = null;
            // The CRLF-prefixed pattern must be replaced first: it turns every frame after the
            // first into indent plus seven spaces, and the second Replace then turns the remaining
            // first frame prefix into "Stack: ", which is also seven characters wide so the frames
            // line up. In the reverse order every frame would get "Stack: ".
            if (e.StackTrace != null) stackText = e.StackTrace.Replace("\r\n   a következő helyen: ", "\r\n" + indent + "       ").Replace("   a következő helyen: ", indent + "Stack: ");

            // When the exception was never thrown StackTrace is null, and concatenating the null
            // stackText adds only the line break.
            ret += "\r\n" + stackText;

            if (e.InnerException != null)
            {
                ret += "\r\n" + indent + "       ----==== Inner Exception: ====----\r\n" + ExceptionToString(e.InnerException, indent + "       ");
            }

            return ret;
        }
    }
}
