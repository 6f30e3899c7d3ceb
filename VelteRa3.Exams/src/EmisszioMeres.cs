/*
 * Defines the emission exam. It supplies three data-entry controls, checks the work sheet for the
 * vehicle fields the emission program needs, and runs the measurement in a native library.
 * Validation gathers every missing-field message into one string through the checker's ref
 * parameter. ShowMeasure loads emisszioVizsga.dll into the shared LinkedDllModule handle and calls
 * its showEmisszio export. GetMeasureResult reads the result through that same handle and then
 * frees the library, so it has to come after ShowMeasure.
 */
using EldaTo.Xml;
using VelteRa.Common;
using System.Runtime.InteropServices;
using VelteRa3.Config;
using EldaTo.Devices;

namespace VelteRa3.Exams
{
    public class EmisszioMeres : DelphiExam
    {
        /// <summary>
        /// Native module handle. ShowMeasure writes it, and GetMeasureResult reads it and then
        /// frees the library. It is zero before the first load or after a failed LoadLibrary.
        /// </summary>
        private int LinkedDllModule; //emisszioVizsga.dll

        public EmisszioMeres() : base()
        {
        }

        public override string MeasureName()
        {
            return "Emissziómérés";
        }

        public override int RequiredAccessLevel()
        {
            return 50;
        }

        /// <summary>
        /// Builds a new dictionary and new controls on every call. Dictionary.Add throws if a title
        /// repeats.
        /// </summary>
        public override System.Collections.Generic.Dictionary<string, UserControlWithXml> DataSheet()
        {
            System.Collections.Generic.Dictionary<string, UserControlWithXml> dataSheet = new System.Collections.Generic.Dictionary<string, UserControlWithXml>();
            dataSheet.Add("Tulajdonos adatai", new UIOwnerData());
            dataSheet.Add("Jármű adatai", new UIVehicleData());
            dataSheet.Add("Emisszió adatok", new UIEmissionData());
            return dataSheet;
        }

        /// <summary>
        /// Returns the messages that the CheckData calls below accumulate in badData, or an empty
        /// string if none was added. A CheckData return value is used only to decide whether to go
        /// on: an empty ENGINE_DATA_6 result skips every further check.
        /// </summary>
        public override string DataIsValid(XmlExtendedDocument workSheet)
        {
            string badData = "";

            MunkalapDataChecker dataChecker = new MunkalapDataChecker(workSheet);

            string itemMissing = dataChecker.CheckData(VehicleData.ENGINE_DATA_6, ref badData);

            if (itemMissing != "")
            {
                MunkalapErtelmezo sheetInterpreter = new MunkalapErtelmezo(workSheet, true);

                // For these four programs, the gating value becomes the BRAKE_2 result, so an
                // empty BRAKE_2 also stops the checks below. Other programs keep the ENGINE_DATA_6
                // result.
                if(sheetInterpreter.EmiPrg == EmissionProgram.PetrolRegulatedCatalyst || sheetInterpreter.EmiPrg == EmissionProgram.PetrolNoCatalyst || sheetInterpreter.EmiPrg == EmissionProgram.PetrolWithOBD || sheetInterpreter.EmiPrg == EmissionProgram.ZeroEmission)
                {
                    itemMissing = dataChecker.CheckData(VehicleData.BRAKE_2, ref badData);
                }

                if (itemMissing != "" && sheetInterpreter.EmiPrg != EmissionProgram.None)
                {
                    // With OTTO set, PetrolNoCatalyst checks nothing more, and every other program
                    // checks the model and electronics fields.
                    if(sheetInterpreter.OTTO)
                    {
                        if(sheetInterpreter.EmiPrg != EmissionProgram.PetrolNoCatalyst)
                        {
                            //Modell
                            dataChecker.CheckData(VehicleData.DRIVER_TYPE, ref badData);
                            dataChecker.CheckData(VehicleData.BIKE_CATEGORY, ref badData);

                            //Gépjármű Elektronika
                            dataChecker.CheckData(VehicleData.ELECTRONICS_DATA_0, ref badData);
                            dataChecker.CheckData(VehicleData.ELECTRONICS_DATA_1, ref badData);
                            dataChecker.CheckData(VehicleData.ELECTRONICS_DATA_2, ref badData);

                            //Joggép adatok
                            if (sheetInterpreter.KVOkod < 2) //Up to genereation 2
                            {
                                dataChecker.CheckData(VehicleData.ELECTRONICS_DATA_5, ref badData);
                            }
                            else//After generation 2
                            {
                                dataChecker.CheckData(VehicleData.ELECTRONICS_DATA_7, ref badData);
                                dataChecker.CheckData(VehicleData.ELECTRONICS_DATA_8, ref badData);
                                dataChecker.CheckData(VehicleData.ELECTRONICS_DATA_9, ref badData);

                                dataChecker.CheckData(VehicleData.ELECTRONICS_DATA_10, ref badData);
                                dataChecker.CheckData(VehicleData.ELECTRONICS_DATA_11, ref badData);
                            }
                        }
                    }
                    else if(sheetInterpreter.EmiPrg != EmissionProgram.ZeroEmission)
                    {
                        //Modell
                        dataChecker.CheckData(VehicleData.DRIVER_TYPE, ref badData);                        
                        dataChecker.CheckData(VehicleData.BIKE_CATEGORY, ref badData);
                        dataChecker.CheckData(VehicleData.DYEL_AIR_FILTER_ORIG, ref badData);
                        dataChecker.CheckData(VehicleData.DYEL_PART_FILTER, ref badData);
                        dataChecker.CheckData(VehicleData.DYEL_TYPE_ORIG, ref badData);
                        dataChecker.CheckData(VehicleData.DYEL_PETROL_WASH, ref badData);
                        dataChecker.CheckData(VehicleData.DYEL_PUMP_CONTROLL, ref badData);
                    }
                }
            }

            return badData;
        }

        public override string MeasureStartable(XmlExtendedDocument workSheet, XmlExtendedDocument config)
        {
            return "";
        }

        /// <summary>
        /// Passes all three documents to the inherited CallMeasure and returns its document
        /// unchanged.
        /// </summary>
        public override XmlExtendedDocument Measure(XmlExtendedDocument workSheet, XmlExtendedDocument config, XmlExtendedDocument szotar)
        {
            return CallMeasure(workSheet, config, szotar);
        }

        /// <summary>
        /// Loads the library from the inherited folder under the executable directory and returns
        /// -1 if loading fails. Otherwise it returns the value of the showEmisszio export, called
        /// with the three byte arrays. The handle stays loaded for GetMeasureResult.
        /// </summary>
        protected override int ShowMeasure(byte[] workSheet, byte[] config, byte[] szotar)
        {
            LinkedDllModule = LoadLibrary(App.ExeDir + "\\inherited\\emisszioVizsga.dll");
            if (LinkedDllModule == 0) return -1;
            showMeasureDelegate helloWorld = (showMeasureDelegate)Marshal.GetDelegateForFunctionPointer(GetProcAddress(LinkedDllModule, "showEmisszio"), typeof(showMeasureDelegate));
            return helloWorld(workSheet, config, szotar);
        }

        /// <summary>
        /// Returns -1 when no handle is held. Otherwise it calls the library's getResult with the
        /// caller's buffer, frees the library and returns getResult's value, so the load made by
        /// ShowMeasure is released here.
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
