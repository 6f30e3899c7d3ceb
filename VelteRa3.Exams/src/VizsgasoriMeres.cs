/*
 * Defines the Vizsgasori mérés exam for DelphiExam: it names itself, asks for access level 50 and
 * offers three data-sheet tabs. Before a run, DataIsValid collects the worksheet fields still
 * missing and MeasureStartable collects configuration problems for the worksheet's brake bench
 * type, each returning an empty string when nothing was added. The measurement itself runs in a
 * native library: ShowMeasure loads it and keeps its handle in LinkedDllModule, and
 * GetMeasureResult later reads the result through that handle and frees it, so the two must run in
 * that order.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using VelteRa.Common;
using VelteRa3.Config;
using EldaTo.Devices;
using EldaTo.Toolbox;
using System.Windows.Controls;

namespace VelteRa3.Exams
{
    using EldaTo.Xml;

    public class VizsgasoriMeres : DelphiExam
    {
        /// <summary>
        /// Module handle from LoadLibrary, 0 when loading failed or before ShowMeasure ran;
        /// GetMeasureResult tests it for 0 and hands it to FreeLibrary.
        /// </summary>
        private Int32 LinkedDllModule;

        public VizsgasoriMeres()
        {
        }

        public override string MeasureName()
        {
            return "Vizsgasori mérés";
        }

        public override int RequiredAccessLevel()
        {
            return 50;
        }

        /// <summary>
        /// Builds fresh controls on every call, keyed by the tab title shown for each.
        /// </summary>
        public override Dictionary<string, UserControlWithXml> DataSheet()
        {
            return new Dictionary<string, UserControlWithXml>
            {
                { "Tulajdonos adatai", new UIOwnerData() },
                { "Jármű adatai", new UIVehicleData() },
                { "Fékadatok", new UIBrakeData() }
            };
        }

        public override string DataIsValid(XmlExtendedDocument workSheet)
        {
            String tulajdonosNeve = "";
            String kategoria = "";
            String hianyzoAdatok = "";
            MunkalapDataChecker c = new MunkalapDataChecker(workSheet);
            // Only the owner-name result and the category are kept; the other checks run for what
            // they write into hianyzoAdatok.
            tulajdonosNeve = c.CheckData(VehicleData.Tulajdonosneve, ref hianyzoAdatok);
            c.CheckData(VehicleData.Tulajdonoscime, ref hianyzoAdatok);
            c.CheckData(VehicleData.Tulajdonosszigszam, ref hianyzoAdatok);
            kategoria = c.CheckData(VehicleData.Kategoria, ref hianyzoAdatok);
            c.CheckData(VehicleData.Gyartmany, ref hianyzoAdatok);
            c.CheckData(VehicleData.Tipuskod, ref hianyzoAdatok);
            c.CheckData(VehicleData.Tipusazonosito, ref hianyzoAdatok);
            c.CheckData(VehicleData.Forgalmiszam, ref hianyzoAdatok);

            // Freight data is required only for category code "01902"; any other category skips
            // this check.
            if (kategoria == "01902")
            {
                c.CheckData(VehicleData.FuvarozasiAdatok, ref hianyzoAdatok);
            }

            if (tulajdonosNeve != "")
            {
                // tulajdonosNeve holds the owner-name check's result, read as an axle count; each step up
                // to 5 checks one more axle type, and counts above 5 add nothing. A non-numeric
                // value checks no axle type.
                int tengelyek;
                int.TryParse(tulajdonosNeve, out tengelyek);
                // For example "3" runs i = 1, 2, 3 and checks the first three axle types; "7" also
                // runs i = 6 and 7, which match no case.
                for(int i = 1; i <= tengelyek; i++)
                {
                    switch (i)
                    {
                        case 1:
                            c.CheckData(VehicleData.ElsoTengelyFajta, ref hianyzoAdatok);
                            break;
                        case 2:
                            c.CheckData(VehicleData.MasodikTengelyFajta, ref hianyzoAdatok);
                            break;
                        case 3:
                            c.CheckData(VehicleData.HarmadikTengelyFajta, ref hianyzoAdatok);
                            break;
                        case 4:
                            c.CheckData(VehicleData.NegyedikTengelyFajta, ref hianyzoAdatok);
                            break;
                        case 5:
                            c.CheckData(VehicleData.OtodikTengelyFajta, ref hianyzoAdatok);
                            break;
                    }
                }
            }

            // The caller gets hianyzoAdatok, which every CheckData call fed by ref, not tulajdonosNeve.
            return hianyzoAdatok;
        }

        /// <summary>
        /// Errors are joined into hibak, one per line; an empty result means no check below found a
        /// problem.
        /// </summary>
        public override string MeasureStartable(XmlExtendedDocument workSheet, XmlExtendedDocument cfg)
        {
            bool invertered = false;
            String hibak = "";
            String xpath = "";
            String fapad = "";
            MunkalapErtelmezo o = new MunkalapErtelmezo(workSheet);
            List<string> lista = new List<string>();

            // The bench type picks the relay-sequence root path, ending in a slash so names can be
            // appended, and the label that prefixes messages; any other type leaves both empty.
            switch (o.fekpadFajta)
            {
                case BrakeBenchType.Car:
                    xpath = "KONFIG/LOKALIS/MERES/VIZSGASOR/FEKPAD/SZEMELY/ELEKTRONIKA/RELE_SZEKVENCIAK/";
                    fapad = "Személy ";
                    break;
                case BrakeBenchType.Truck:
                    xpath = "KONFIG/LOKALIS/MERES/VIZSGASOR/FEKPAD/TEHER/ELEKTRONIKA/RELE_SZEKVENCIAK/";
                    fapad = "Teher ";
                    break;
                case BrakeBenchType.Bike:
                    xpath = "KONFIG/LOKALIS/MERES/VIZSGASOR/FEKPAD/MOTOR/ELEKTRONIKA/RELE_SZEKVENCIAK/";
                    fapad = "Motorkerékpár ";
                    break;
            }

            // Reads INVERTERES/@ERTEK under the same bench's ELEKTRONIKA node; when it is true the
            // relay-sequence checks below are all skipped, while the parking-brake module check
            // still runs.
            switch (o.fekpadFajta)
            {
                case BrakeBenchType.Car:
                    if (cfg.SelectSingleNode("KONFIG/LOKALIS/MERES/VIZSGASOR/FEKPAD/SZEMELY/ELEKTRONIKA").GetValueAsBoolean("INVERTERES/@ERTEK"))
                    {
                        invertered = true;
                    }
                    break;
                case BrakeBenchType.Truck:
                    if (cfg.SelectSingleNode("KONFIG/LOKALIS/MERES/VIZSGASOR/FEKPAD/TEHER/ELEKTRONIKA").GetValueAsBoolean("INVERTERES/@ERTEK"))
                    {
                        invertered = true;
                    }
                    break;
                case BrakeBenchType.Bike:
                    if (cfg.SelectSingleNode("KONFIG/LOKALIS/MERES/VIZSGASOR/FEKPAD/MOTOR/ELEKTRONIKA").GetValueAsBoolean("INVERTERES/@ERTEK"))
                    {
                        invertered = true;
                    }
                    break;
            }


            // Needs the FekMeresElektromosKezi workstation function whenever the vehicle has an
            // electric parking brake, whatever the bench setup.
            if (o.elektromosKezifek)
            {
                if (!ConfigProvider.Instance.workstation.CheckFunction(Funkcio.FekMeresElektromosKezi))
                {
                    // The conditional separator puts "\r\n" only between messages, so two errors
                    // read "A\r\nB" with no leading blank line.
                    hibak += (hibak != "" ? "\r\n" : "") + "A jármű elektromos rögzítőfékes, de az állógörgős elektromos rögzítőfék méréshez szükséges szoftvermodul nincs aktiválva. Ha a rögzítőféket hagyományos módon szeretné mérni, akkor a jármű adatlapján állítsa át a rögzítőfék fajtáját pl. mechanikusra. Szoftvermodul aktiválással kapcsolatban keresse forgalmazóját, vagy hívja munkatársunkat a +36 1 555 0100 telefonszámon.";
                }
            }

            if (!invertered)
            {
                if (o.fekpadFajta != BrakeBenchType.Bike)
                {
                    // osszkerekes wins over sperrDifis: it needs INDITAS and LEALLITAS under both
                    // BAL_ELORE and JOBB_ELORE, while the sperr and normal cases each need
                    // INDITAS, LEALLITAS and BEFEKEZES.
                    if (o.osszkerekes)
                    {
                        if (isEmptySequence(cfg, xpath + "BAL_ELORE/INDITAS") || isEmptySequence(cfg, xpath + "BAL_ELORE/LEALLITAS") || isEmptySequence(cfg, xpath + "JOBB_ELORE/INDITAS") || isEmptySequence(cfg, xpath + "JOBB_ELORE/LEALLITAS"))
                        {
                            hibak += (hibak != "" ? "\r\n" : "") + fapad + "összkerék fékpadindítás relészekvenciái hiányosak.";
                        }
                    }
                    else
                    {
                        if (o.sperrDifis)
                        {
                            if (isEmptySequence(cfg, xpath + "SPERR/INDITAS") || isEmptySequence(cfg, xpath + "SPERR/LEALLITAS") || isEmptySequence(cfg, xpath + "SPERR/BEFEKEZES"))
                            {
                                hibak += (hibak != "" ? "\r\n" : "") + fapad + "sperr fékpadindítás relészekvenciái hiányosak.";
                            }
                        }
                        else
                        {
                            if (isEmptySequence(cfg, xpath + "NORMAL/INDITAS") || isEmptySequence(cfg, xpath + "NORMAL/LEALLITAS") || isEmptySequence(cfg, xpath + "NORMAL/BEFEKEZES"))
                            {
                                hibak += (hibak != "" ? "\r\n" : "") + fapad + "normál fékpadindítás relészekvenciái hiányosak.";
                            }
                        }
                    }

                    // On any bench but Bike an electric parking brake also needs INDITAS and
                    // LEALLITAS under both NYOMATEK_BAL and NYOMATEK_JOBB.
                    if (o.elektromosKezifek)
                    {
                        if (isEmptySequence(cfg, xpath + "NYOMATEK_BAL/INDITAS") || isEmptySequence(cfg, xpath + "NYOMATEK_BAL/LEALLITAS") ||
                            isEmptySequence(cfg, xpath + "NYOMATEK_JOBB/INDITAS") || isEmptySequence(cfg, xpath + "NYOMATEK_JOBB/LEALLITAS"))
                        {
                            hibak += (hibak != "" ? "\r\n" : "") + fapad + "elektromos kézifék fékpadindítás relészekvenciái hiányosak.";
                        }
                    }
                }
                else
                {
                    // Bike benches keep their three sequences directly under RELE_SZEKVENCIAK,
                    // with no mode level.
                    if (isEmptySequence(cfg, xpath + "INDITAS") || isEmptySequence(cfg, xpath + "LEALLITAS") || isEmptySequence(cfg, xpath + "BEFEKEZES"))
                    {
                        hibak += (hibak != "" ? "\r\n" : "") + fapad + "fékpadindítás relészekvenciái hiányosak.";
                    }
                }
            }
            return hibak;
        }

        /// <summary>
        /// A sequence counts as present only if it has at least one SOR child; a missing node
        /// counts as empty too, since it matches no SOR. E.g. xpath + "NORMAL/INDITAS" is tested as
        /// ".../RELE_SZEKVENCIAK/NORMAL/INDITAS/SOR".
        /// </summary>
        private bool isEmptySequence(XmlExtendedDocument config, string path)
        {
            if (config.SelectNodes(path + "/SOR").Count == 0)
                return true;
            return false;
        }

        public override XmlExtendedDocument Measure(XmlExtendedDocument workSheet, XmlExtendedDocument config, XmlExtendedDocument szotar)
        {
            // Hands the three documents to the base class's CallMeasure and returns its result.
            return CallMeasure(workSheet, config, szotar);
        }

        protected override Int32 ShowMeasure(byte[] workSheet, byte[] config, byte[] szotar)
        {
            // Loads vizsgasor.dll from the inherited folder under App.ExeDir; a 0 handle means the
            // load failed and the run reports -1 without calling into the library.
            LinkedDllModule = LoadLibrary(App.ExeDir + "\\inherited\\vizsgasor.dll");
            if (LinkedDllModule == 0)
            {
                return -1;
            }

            // The library stays loaded after this call so GetMeasureResult can reach getResult
            // through the same handle.
            showMeasureDelegate d = (showMeasureDelegate)Marshal.GetDelegateForFunctionPointer(GetProcAddress(LinkedDllModule, "showVizsgasor"), typeof(showMeasureDelegate));

            return d(workSheet, config, szotar);
        }

        protected override unsafe int GetMeasureResult(byte* munkalap)
        {
            // Without a loaded module there is nothing to ask, so -1 is returned as in
            // ShowMeasure.
            if (LinkedDllModule == 0)
            {
                return -1;
            }

            getResultDelegate d = (getResultDelegate)Marshal.GetDelegateForFunctionPointer(GetProcAddress(LinkedDllModule, "getResult"), typeof(getResultDelegate));
            // getResult is called with the munkalap buffer before FreeLibrary, since the function
            // pointer is unusable once the module is unloaded.
            int result = d(munkalap);
            FreeLibrary(LinkedDllModule);
            return result;
        }

    }
}
