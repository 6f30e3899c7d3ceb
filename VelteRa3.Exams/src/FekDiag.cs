/*
 * Checks a worksheet and the station config before a brake diagnostic, then runs the diagnostic
 * through FekDiagMeresVezerlo. DataIsValid collects messages about missing vehicle fields, adding
 * extra fields for the bench code and the brake count. MeasureStartable picks a config branch for
 * the bench type (car, truck or motorcycle) and reads whether that bench is inverter driven. It
 * then checks that every relay sequence the vehicle needs has at least one SOR row, and that
 * electric parking brake measurement is enabled on the workstation. Both checks return an empty
 * string when nothing is wrong, or messages joined with CRLF.
 */
#region

using System;
using System.Collections.Generic;
using VelteRa.Common;
using VelteRa3.Config;
using EldaTo.Devices;
using EldaTo.Toolbox;

#endregion

namespace VelteRa3.Exams
{
    using EldaTo.Xml;

    public class FekDiag : IExam
    {
        public string MeasureName()
        {
            return "Fékdiagnosztika";
        }


        public int RequiredAccessLevel()
        {
            return 50;
        }


        /// <summary>
        /// Returns three input controls keyed by their captions: owner data, vehicle data and brake
        /// data.
        /// </summary>
        public Dictionary<string, UserControlWithXml> DataSheet()
        {
            return new Dictionary<string, UserControlWithXml>
            {
                {"Tulajdonos adatai", new UIOwnerData()},
                {"Jármű adatai", new UIVehicleData()},
                {"Fékadatok", new UIBrakeData()}
            };
        }

        /// <summary>
        /// Munkalap adatok helyességének ellenőrzése
        /// </summary>
        /// <param name="workSheet">Munkalap</param>
        /// <returns>Üres string ha minden helyes, eredeti üzenet ha helytelen</returns>
        public string DataIsValid(XmlExtendedDocument workSheet)
        {
            // Each CheckData call can add to message through the ref parameter and returns the
            // field value. Only two of those return values are kept for the checks below.
            string message = "";
            MunkalapDataChecker checker = new MunkalapDataChecker(workSheet);

            string fekfajta = checker.CheckData(VehicleData.Felfuggesztes, ref message);
            checker.CheckData(VehicleData.FekTipus, ref message);
            checker.CheckData(VehicleData.TipusOssz, ref message);
            string fekpadfajta = checker.CheckData(VehicleData.Fekpad, ref message);
            checker.CheckData(VehicleData.ElektronikusAllomanyFek, ref message);
            checker.CheckData(VehicleData.ElektronikusAllomanyKi, ref message);

            // The pedal force field is required only when the bench field holds exactly "01902".
            if (fekpadfajta == "01902")
            {
                checker.CheckData(VehicleData.Pedalero, ref message);
            }

            // The value read for Felfuggesztes is a count, and the loop checks one extra field per
            // step from 1 up to that count. For "3" it checks Excentercsapagyas, Merev and
            // Tarcsas. Counts above 5 add nothing past Ketagyas, and 0 or less checks none. A
            // non-numeric value makes Convert.ToInt32 throw a FormatException.
            if (fekfajta != "")
            {
                for (int i = 1; i <= Convert.ToInt32(fekfajta); i++)
                {
                    switch (i)
                    {
                        case 1:
                            checker.CheckData(VehicleData.Excentercsapagyas, ref message);
                            break;
                        case 2:
                            checker.CheckData(VehicleData.Merev, ref message);
                            break;
                        case 3:
                            checker.CheckData(VehicleData.Tarcsas, ref message);
                            break;
                        case 4:
                            checker.CheckData(VehicleData.Dobosfek, ref message);
                            break;
                        case 5:
                            checker.CheckData(VehicleData.Ketagyas, ref message);
                            break;
                    }
                }
            }
            return message;
        }

        /// <summary>
        /// Annak ellenőrzése, hogy alkalmazható-e a mérési módszer adott esetben
        /// </summary>
        /// <param name="workSheet">Munkalap</param>
        /// <param name="cfg">Konfigurációs fájl</param>
        /// <returns>Üres string ha lehet mérni, nem üres string ha nem</returns>
        public string MeasureStartable(XmlExtendedDocument workSheet, XmlExtendedDocument cfg)
        {
            bool inverterControlled = false;
            string exception = "";
            string xpath = "";
            string prefix = "";

            // The parsed worksheet gives the bench type and the all-wheel, sperr and electric
            // parking brake flags that decide which sequences are checked.
            MunkalapErtelmezo razor = new MunkalapErtelmezo(workSheet);
            var fileExistences = new List<string>();

            // Sets the config base path of the relay sequences and the message prefix for each
            // bench type. Any other bench type leaves both as empty strings.
            switch (razor.fekpadFajta)
            {
                case BrakeBenchType.Car:
                    xpath = "KONFIG/LOKALIS/MERES/VIZSGASOR/FEKPAD/SZEMELY/ELEKTRONIKA/RELE_SZEKVENCIAK/";
                    prefix = "Személy ";
                    break;
                case BrakeBenchType.Truck:
                    xpath = "KONFIG/LOKALIS/MERES/VIZSGASOR/FEKPAD/TEHER/ELEKTRONIKA/RELE_SZEKVENCIAK/";
                    prefix = "Teher ";
                    break;
                case BrakeBenchType.Bike:
                    xpath = "KONFIG/LOKALIS/MERES/VIZSGASOR/FEKPAD/MOTOR/ELEKTRONIKA/RELE_SZEKVENCIAK/";
                    prefix = "Motorkerékpár ";
                    break;
            }

            // Reads the INVERTERES flag under that bench's ELEKTRONIKA node. When it is true, all
            // relay sequence checks below are skipped.
            switch (razor.fekpadFajta)
            {
                case BrakeBenchType.Car:
                    if (cfg.SelectSingleNode("KONFIG/LOKALIS/MERES/VIZSGASOR/FEKPAD/SZEMELY/ELEKTRONIKA").GetValueAsBoolean("INVERTERES/@ERTEK"))
                    {
                        inverterControlled = true;
                    }
                    break;
                case BrakeBenchType.Truck:
                    if (cfg.SelectSingleNode("KONFIG/LOKALIS/MERES/VIZSGASOR/FEKPAD/TEHER/ELEKTRONIKA").GetValueAsBoolean("INVERTERES/@ERTEK"))
                    {
                        inverterControlled = true;
                    }
                    break;
                case BrakeBenchType.Bike:
                    if (cfg.SelectSingleNode("KONFIG/LOKALIS/MERES/VIZSGASOR/FEKPAD/MOTOR/ELEKTRONIKA").GetValueAsBoolean("INVERTERES/@ERTEK"))
                    {
                        inverterControlled = true;
                    }
                    break;
            }

            // This check runs even for inverter benches: an electric parking brake needs the
            // workstation function FekMeresElektromosKezi to be enabled.
            if (razor.elektromosKezifek && !ConfigProvider.Instance.workstation.CheckFunction(Funkcio.FekMeresElektromosKezi))
            {
                // The CRLF separator is added only when exception already has text, so messages
                // stack one per line without a leading break.
                exception += (exception != "" ? "\r\n" : "") + "A jármű elektromos rögzítőfékes, de az állógörgős elektromos rögzítőfék méréshez szükséges szoftvermodul nincs aktiválva." +
                             " Ha a rögzítőféket hagyományos módon szeretné mérni, akkor a jármű adatlapján állítsa át a rögzítőfék fajtáját pl. mechanikusra." +
                             " Szoftvermodul aktiválással kapcsolatban keresse forgalmazóját, vagy hívja munkatársunkat a +36 1 555 0199 telefonszámon.";
            }

            if (!inverterControlled)
            {
                if (razor.fekpadFajta != BrakeBenchType.Bike)
                {
                    // Only one drive set is checked, in this order: all-wheel, then sperr, then
                    // normal. A vehicle flagged both all-wheel and sperr is checked only for the
                    // BAL_ELORE and JOBB_ELORE start and stop sequences.
                    if(razor.osszkerekes)
                    {
                        if (isEmptySequence(cfg, xpath + "BAL_ELORE/INDITAS") ||
                            isEmptySequence(cfg, xpath + "BAL_ELORE/LEALLITAS") ||
                            isEmptySequence(cfg, xpath + "JOBB_ELORE/INDITAS") ||
                            isEmptySequence(cfg, xpath + "JOBB_ELORE/LEALLITAS"))
                        {
                            exception += (exception != "" ? "\r\n" : "") + prefix + "összkerék fékpadindítás relészekvenciái hiányosak.";
                        }
                    }
                    else if(razor.sperrDifis)
                    {
                        if (isEmptySequence(cfg, xpath + "SPERR/INDITAS") ||
                            isEmptySequence(cfg, xpath + "SPERR/LEALLITAS") ||
                            isEmptySequence(cfg, xpath + "SPERR/BEFEKEZES"))
                        {
                            exception += (exception != "" ? "\r\n" : "") + prefix + "sperr fékpadindítás relészekvenciái hiányosak.";
                        }
                    }
                    else
                    {
                        if (isEmptySequence(cfg, xpath + "NORMAL/INDITAS") ||
                            isEmptySequence(cfg, xpath + "NORMAL/LEALLITAS") ||
                            isEmptySequence(cfg, xpath + "NORMAL/BEFEKEZES"))
                        {
                            exception += (exception != "" ? "\r\n" : "") + prefix + "normál fékpadindítás relészekvenciái hiányosak.";
                        }
                    }

                    // For an electric parking brake, the left and right torque start and stop
                    // sequences are checked on top of the drive set chosen above.
                    if(razor.elektromosKezifek)
                    {
                        if (isEmptySequence(cfg, xpath + "NYOMATEK_BAL/INDITAS") ||
                            isEmptySequence(cfg, xpath + "NYOMATEK_BAL/LEALLITAS") ||
                            isEmptySequence(cfg, xpath + "NYOMATEK_JOBB/INDITAS") ||
                            isEmptySequence(cfg, xpath + "NYOMATEK_JOBB/LEALLITAS"))
                        {
                            exception += (exception != "" ? "\r\n" : "") + prefix + "elektromos kézifék fékpadindítás relészekvenciái hiányosak.";
                        }
                    }
                }
                else
                {
                    // Motorcycle benches keep start, stop and braking sequences directly under the
                    // base path, with no drive mode level.
                    if (isEmptySequence(cfg, xpath + "INDITAS") ||
                        isEmptySequence(cfg, xpath + "LEALLITAS") ||
                        isEmptySequence(cfg, xpath + "BEFEKEZES"))
                    {
                        exception += (exception != "" ? "\r\n" : "") + prefix + "fékpadindítás relészekvenciái hiányosak.";
                    }
                }
            }
            return exception;
        }

        private bool isEmptySequence(XmlExtendedDocument config, string path)
        {
            // A sequence counts as empty when the node at path has no SOR child rows, so a node
            // that is present but has no rows also fails the check.
            if (config.SelectNodes(path + "/SOR").Count == 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Mérés elindítása
        /// </summary>
        /// <param name="workSheet">Munkalap</param>
        /// <param name="config">Konfigurációs fájl</param>
        /// <param name="szotar">Szótár (hálózati helyen található)</param>
        /// <returns>Visszatérési érték mérésvezérlőtől, null ha hiba történt és leáll a mérés</returns>
        public XmlExtendedDocument Measure(XmlExtendedDocument workSheet, XmlExtendedDocument config, XmlExtendedDocument szotar)
        {
            // The controller returns a plain XmlDocument, or null to stop the measurement. Null is
            // passed on as null.
            System.Xml.XmlDocument result = new FekDiagMeresVezerlo(workSheet, config, szotar).Run();
            var xml = new XmlExtendedDocument();
            if (result == null)
            {
                xml = null;
            }
            else
            {
                // Only the root element's OuterXml is loaded, so nodes outside the root, such as
                // an XML declaration, are not copied into the returned extended document.
                xml.LoadXml(result.DocumentElement.OuterXml);
            }
            return xml;
        }
    }
}
