/*
 * Defines the brake exam. It validates brake data on the work sheet, checks that the configuration
 * holds the relay sequences the selected bench needs, and runs the measurement through the showFek
 * export of vizsgasor.dll. DataIsValid reads a count from BRAKE_0 and checks one per-circuit field
 * for each unit of that count. MeasureStartable picks a configuration branch by bench type, skips
 * relay checks on inverter benches and joins one message per incomplete group with line breaks.
 * ShowMeasure stores the library handle that GetMeasureResult later reads and frees, so the two
 * must run in that order.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using VelteRa.Common;
using VelteRa3.Config;
using EldaTo.Devices;
using EldaTo.Toolbox;

namespace VelteRa3.Exams
{
    using EldaTo.Xml;

    public class FekMeres : DelphiExam
    {
        /// <summary>
        /// Native module handle, shared by ShowMeasure, which sets it, and GetMeasureResult, which
        /// uses it and then frees the library. It is zero before a load or after a failed
        /// LoadLibrary.
        /// </summary>
        private int LinkedDllModule; //vizsgasor dll

        public FekMeres() : base()
        {
        }

        public override string MeasureName()
        {
            return "Fékmérés";
        }

        public override int RequiredAccessLevel()
        {
            return 50;
        }

        /// <summary>
        /// Builds new controls on each call. Dictionary.Add throws on a repeated title.
        /// </summary>
        public override System.Collections.Generic.Dictionary<string, UserControlWithXml> DataSheet()
        {
            System.Collections.Generic.Dictionary<string, UserControlWithXml> dataSheet = new System.Collections.Generic.Dictionary<string, UserControlWithXml>();
            dataSheet.Add("Tulajdonos adatai", new UIOwnerData());
            dataSheet.Add("Jármű adatai", new UIVehicleData());
            dataSheet.Add("Fékadatok", new UIBrakeData());
            return dataSheet;
        }

        /// <summary>
        /// Accumulates messages into badData through the ref parameter. Only the BRAKE_0 and
        /// BRAKE_3 return values are kept, because later steps depend on them; the other calls
        /// matter only for what they add to badData.
        /// </summary>
        public override string DataIsValid(XmlExtendedDocument workSheet)
        {
            string brakeCircuits = "";
            string option = "";
            string badData = "";

            MunkalapDataChecker dataChecker = new MunkalapDataChecker(workSheet);

            //Szükséges minimum adatok megléte
            string brakesMissing = dataChecker.CheckData(VehicleData.BRAKE_0, ref badData);
            dataChecker.CheckData(VehicleData.BRAKE_1, ref badData);        //Van-e kézifék
            dataChecker.CheckData(VehicleData.BRAKE_2, ref badData);        //Bekötött fékkör darabszáma (1\2)
            option = dataChecker.CheckData(VehicleData.BRAKE_3, ref badData);
            dataChecker.CheckData(VehicleData.BRAKE_5, ref badData);        //ABS-esek-e a fékek
            dataChecker.CheckData(VehicleData.BRAKE_6, ref badData);
            dataChecker.CheckData(VehicleData.BRAKE_8, ref badData);        //EBD vezérlés
            dataChecker.CheckData(VehicleData.BRAKE_9, ref badData);        //Elektromos kézifék (0\1)

            //Ha ABS, akkor típus kérdezése (ez csak ABS-nál aktuális kérdés)
            if (option == "01902")
            {
                dataChecker.CheckData(VehicleData.BRAKE_4, ref badData);    //ABS típusa
            }

            //Fékkörönkéti adatellenőrzés, ha vannak fékkörök
            if (brakesMissing != "")
            {
                int howMany = Convert.ToInt32(brakesMissing);

                // Each pass checks the field of circuit i. A count of 3 checks BRAKE_0X1,
                // BRAKE_0X2 and BRAKE_0X3. Counts above 5 still check only the first five, because
                // no case matches i greater than 5, and 0 or a negative count checks none.
                for (int i = 1; i <= howMany; i++)
                {
                    switch (i)
                    {
                        case 1: { dataChecker.CheckData(VehicleData.BRAKE_0X1, ref badData); } break; /* Első fékkör */
                        case 2: { dataChecker.CheckData(VehicleData.BRAKE_0X2, ref badData); } break; /* Második fékkör */
                        case 3: { dataChecker.CheckData(VehicleData.BRAKE_0X3, ref badData); } break; /* Harmadik fékkör */
                        case 4: { dataChecker.CheckData(VehicleData.BRAKE_0X4, ref badData); } break; /* Negyedik fékkör */
                        case 5: { dataChecker.CheckData(VehicleData.BRAKE_0X5, ref badData); } break; /* Ötödik fékkör */
                    }
                }
            }
            return badData;
        }

        /// <summary>
        /// Returns an empty string when no problem is found, otherwise one line per problem group.
        /// </summary>
        public override string MeasureStartable(XmlExtendedDocument workSheet, XmlExtendedDocument cfg)
        {
            bool isBrakeBenchInverter = false;
            string badData = "";
            string Path = "";
            string BenchType = "";

            MunkalapErtelmezo sheetInterpreter = new MunkalapErtelmezo(workSheet);

            // Collects the names of empty relay sequences. Only its count is read, to decide
            // whether a group's message is added.
            System.Collections.Generic.List<string> missing = new System.Collections.Generic.List<string>();

            // Picks the configuration branch and the label that prefixes each message. For a bench
            // type not listed here, both stay empty strings.
            switch (sheetInterpreter.fekpadFajta)
            {
                case BrakeBenchType.Car:
                    {
                        Path = "KONFIG/LOKALIS/MERES/VIZSGASOR/FEKPAD/SZEMELY/ELEKTRONIKA/RELE_SZEKVENCIAK/";
                        BenchType = "Személy ";
                    }
                    break;
                case BrakeBenchType.Truck:
                    {
                        Path = "KONFIG/LOKALIS/MERES/VIZSGASOR/FEKPAD/TEHER/ELEKTRONIKA/RELE_SZEKVENCIAK/";
                        BenchType = "Teher ";
                    }
                    break;
                case BrakeBenchType.Bike:
                    {
                        Path = "KONFIG/LOKALIS/MERES/VIZSGASOR/FEKPAD/MOTOR/ELEKTRONIKA/RELE_SZEKVENCIAK/";
                        BenchType = "Motorkerékpár ";
                    }
                    break;
            }
            // Reads the INVERTERES flag from the ELEKTRONIKA node of the same branch. A bench type
            // not listed here leaves the flag false.
            switch (sheetInterpreter.fekpadFajta)
            {
                case BrakeBenchType.Car:
                    {
                        if (cfg.SelectSingleNode("KONFIG/LOKALIS/MERES/VIZSGASOR/FEKPAD/SZEMELY/ELEKTRONIKA").GetValueAsBoolean("INVERTERES/@ERTEK"))
                        {
                            isBrakeBenchInverter = true;
                        }
                        break;
                    }
                case BrakeBenchType.Truck:
                    {
                        if (cfg.SelectSingleNode("KONFIG/LOKALIS/MERES/VIZSGASOR/FEKPAD/TEHER/ELEKTRONIKA").GetValueAsBoolean("INVERTERES/@ERTEK"))
                        {
                            isBrakeBenchInverter = true;
                        }
                        break;
                    }
                case BrakeBenchType.Bike:
                    {
                        if (cfg.SelectSingleNode("KONFIG/LOKALIS/MERES/VIZSGASOR/FEKPAD/MOTOR/ELEKTRONIKA").GetValueAsBoolean("INVERTERES/@ERTEK"))
                        {
                            isBrakeBenchInverter = true;
                        }
                        break;
                    }                
            }

            //Aktiválva van-e a szoftvermodul
            if (sheetInterpreter.elektromosKezifek && !ConfigProvider.Instance.workstation.CheckFunction(Funkcio.FekMeresElektromosKezi))
            {
                // Adding the separator only when badData is already non-empty keeps the result
                // free of a leading line break. The same pattern joins every message below.
                badData += (badData != "" ? "\r\n" : "") + "A jármű elektromos rögzítőfékes, de az állógörgős elektromos rögzítőfék méréshez szükséges szoftvermodul nincs aktiválva. Ha a rögzítőféket hagyományos módon szeretné mérni, akkor a jármű adatlapján állítsa át a rögzítőfék fajtáját pl. mechanikusra. Szoftvermodul aktiválással kapcsolatban keresse forgalmazóját, vagy hívja munkatársunkat a +36 20 555 0100 telefonszámon.";
            }

            // On an inverter bench, no relay sequence is checked at all.
            if (!isBrakeBenchInverter)
            {
                if(sheetInterpreter.fekpadFajta != BrakeBenchType.Bike)
                {
                    // All-wheel mode needs INDITAS and LEALLITAS sequences under both BAL_ELORE
                    // and JOBB_ELORE. Example: if only JOBB_ELORE/LEALLITAS has no SOR rows,
                    // missing holds one name and a single all-wheel message is added.
                    if (sheetInterpreter.osszkerekes)
                    {
                        if (isEmptySequence(cfg, Path + "BAL_ELORE/INDITAS"))
                        {
                            missing.Add("BAL_ELORE/INDITAS");
                        }
                        if (isEmptySequence(cfg, Path + "BAL_ELORE/LEALLITAS"))
                        {
                            missing.Add("BAL_ELORE/LEALLITAS");
                        }
                        if (isEmptySequence(cfg, Path + "JOBB_ELORE/INDITAS"))
                        {
                            missing.Add("JOBB_ELORE/INDITAS");
                        }
                        if (isEmptySequence(cfg, Path + "JOBB_ELORE/LEALLITAS"))
                        {
                            missing.Add("JOBB_ELORE/LEALLITAS");
                        }

                        if (missing.Count > 0)
                        {
                            badData += (badData != "" ? "\r\n" : "") + BenchType + "összkerék fékpadindítás relészekvenciái hiányosak.";
                        }
                    }
                    // Nem összkerék
                    else
                    {
                        // sperrDifis selects the SPERR group, and otherwise the NORMAL group is
                        // used. Both need INDITAS, LEALLITAS and BEFEKEZES sequences.
                        if (sheetInterpreter.sperrDifis) //Sperr
                        {
                            if (isEmptySequence(cfg, Path + "SPERR/INDITAS"))
                            {
                                missing.Add("SPERR/INDITAS");
                            }
                            if (isEmptySequence(cfg, Path + "SPERR/LEALLITAS"))
                            {
                                missing.Add("SPERR/LEALLITAS");
                            }
                            if (isEmptySequence(cfg, Path + "SPERR/BEFEKEZES"))
                            {
                                missing.Add("SPERR/BEFEKEZES");
                            }
                            if(missing.Count > 0)
                            {
                                badData += (badData != "" ? "\r\n" : "") + BenchType + "sperr fékpadindítás relészekvenciái hiányosak.";
                            }
                        }
                        else
                        {
                            //Normal
                            if (isEmptySequence(cfg, Path + "NORMAL/INDITAS"))
                            {
                                missing.Add("NORMAL/INDITAS");
                            }
                            if (isEmptySequence(cfg, Path + "NORMAL/LEALLITAS"))
                            {
                                missing.Add("NORMAL/LEALLITAS");
                            }

                            if (isEmptySequence(cfg, Path + "NORMAL/BEFEKEZES"))
                            {
                                missing.Add("NORMAL/BEFEKEZES");
                            }

                            if (missing.Count > 0)
                            {
                                badData += (badData != "" ? "\r\n" : "") + BenchType + "normál fékpadindítás relészekvenciái hiányosak.";
                            }
                        }
                    }

                    // This check runs on top of the group above for any non-bike, non-inverter
                    // bench. Clearing missing first stops names left over from that group from
                    // triggering this message.
                    if(sheetInterpreter.elektromosKezifek)
                    {
                        missing.Clear();

                        if (isEmptySequence(cfg, Path + "NYOMATEK_BAL/INDITAS"))
                        {
                            missing.Add("NYOMATEK_BAL/INDITAS");
                        }
                        if (isEmptySequence(cfg, Path + "NYOMATEK_BAL/LEALLITAS"))
                        {
                            missing.Add("NYOMATEK_BAL/LEALLITAS");
                        }
                        if (isEmptySequence(cfg, Path + "NYOMATEK_JOBB/INDITAS"))
                        {
                            missing.Add("NYOMATEK_JOBB/INDITAS");
                        }
                        if (isEmptySequence(cfg, Path + "NYOMATEK_JOBB/LEALLITAS"))
                        {
                            missing.Add("NYOMATEK_JOBB/LEALLITAS");
                        }
                        if (missing.Count > 0)
                        {
                            badData += (badData != "" ? "\r\n" : "") + BenchType + "elektromos kézifék fékpadindítás relészekvenciái hiányosak.";
                        }
                    }
                }
                else
                {
                    //MOTORKERÉKPÁR
                    if (isEmptySequence(cfg, Path + "INDITAS"))
                    {
                        missing.Add("INDITAS");
                    }
                    if (isEmptySequence(cfg, Path + "LEALLITAS"))
                    {
                        missing.Add("LEALLITAS");
                    }

                    if (isEmptySequence(cfg, Path + "BEFEKEZES"))
                    {
                        missing.Add("BEFEKEZES");
                    }
                    if (missing.Count > 0)
                    {
                        badData += (badData != "" ? "\r\n" : "") + BenchType + "fékpadindítás relészekvenciái hiányosak.";
                    }
                }
            }
            return badData;
        }

        /// <summary>
        /// A sequence counts as empty when the path has no SOR child. For example, Path plus
        /// NORMAL/INDITAS is tested by selecting Path plus NORMAL/INDITAS/SOR.
        /// </summary>
        private bool isEmptySequence(XmlExtendedDocument config, string path)
        {
            if(config.SelectNodes(path + "/SOR").Count == 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Passes all three documents to the inherited CallMeasure and returns its result
        /// unchanged.
        /// </summary>
        public override XmlExtendedDocument Measure(XmlExtendedDocument workSheet, XmlExtendedDocument config, XmlExtendedDocument szotar)
        {
            return CallMeasure(workSheet, config, szotar);
        }

        /// <summary>
        /// Returns -1 if vizsgasor.dll cannot be loaded, otherwise the value of its showFek export.
        /// The handle stays loaded for GetMeasureResult.
        /// </summary>
        protected override int ShowMeasure(byte[] workSheet, byte[] config, byte[] szotar)
        {
            LinkedDllModule = LoadLibrary(App.ExeDir + "\\inherited\\vizsgasor.dll");
            if (LinkedDllModule == 0) return -1;
            showMeasureDelegate helloWorld = (showMeasureDelegate)Marshal.GetDelegateForFunctionPointer(GetProcAddress(LinkedDllModule, "showFek"), typeof(showMeasureDelegate));
            return helloWorld(workSheet, config, szotar);
        }

        /// <summary>
        /// Returns -1 without a handle. Otherwise it returns the value of getResult for the
        /// caller's buffer and frees the library that ShowMeasure loaded.
        /// </summary>
        protected override unsafe int GetMeasureResult(byte* munkalap)
        {
            if (LinkedDllModule == 0) return -1;
            getResultDelegate getResult = (getResultDelegate)Marshal.GetDelegateForFunctionPointer(GetProcAddress(LinkedDllModule, "getResult"), typeof(getResultDelegate));
            var result = getResult(munkalap);
            FreeLibrary(LinkedDllModule);
            return result;
        }
    }
}
