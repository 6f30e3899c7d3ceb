/*
 * Defines an exam that shows owner and vehicle data, requires only BRAKE_0 on the work sheet, and
 * runs in the showLengescsillapito export of vizsgasor.dll. ShowMeasure keeps the library handle
 * that GetMeasureResult reads and frees afterwards, so ShowMeasure has to run first.
 */
using EldaTo.Xml;
using VelteRa.Common;
using System.Runtime.InteropServices;

namespace VelteRa3.Exams
{
    public class LengesMeres : DelphiExam
    {
        /// <summary>
        /// Handle shared by ShowMeasure and GetMeasureResult. It is zero before a load or after a
        /// failed LoadLibrary.
        /// </summary>
        private int LinkedDllModule; //vizsgasor dll

        public LengesMeres() : base()
        {

        }

        public override string MeasureName()
        {
            return "Lengéscsillapító mérés";
        }

        public override int RequiredAccessLevel()
        {
            return 50;
        }

        public override System.Collections.Generic.Dictionary<string, UserControlWithXml> DataSheet()
        {
            System.Collections.Generic.Dictionary<string, UserControlWithXml> dataSheet = new System.Collections.Generic.Dictionary<string, UserControlWithXml>();
            dataSheet.Add("Tulajdonos adatai", new UIOwnerData());
            dataSheet.Add("Jármű adatai", new UIVehicleData());
            return dataSheet;
        }

        /// <summary>
        /// Returns whatever CheckData appends to badData for BRAKE_0, or an empty string. The
        /// CheckData return value itself is not used.
        /// </summary>
        public override string DataIsValid(XmlExtendedDocument workSheet)
        {
            string badData = "";

            MunkalapDataChecker dataChecker = new MunkalapDataChecker(workSheet);

            dataChecker.CheckData(VehicleData.BRAKE_0, ref badData);

            return badData;
        }

        public override string MeasureStartable(XmlExtendedDocument workSheet, XmlExtendedDocument config)
        {
            return "";
        }

        public override XmlExtendedDocument Measure(XmlExtendedDocument workSheet, XmlExtendedDocument config, XmlExtendedDocument szotar)
        {
            return CallMeasure(workSheet, config, szotar);
        }

        /// <summary>
        /// Returns -1 if vizsgasor.dll cannot be loaded, otherwise the value of
        /// showLengescsillapito called with the three byte arrays.
        /// </summary>
        protected override int ShowMeasure(byte[] workSheet, byte[] config, byte[] szotar)
        {
            LinkedDllModule = LoadLibrary(App.ExeDir + "\\inherited\\vizsgasor.dll");
            if (LinkedDllModule == 0) return -1;
            showMeasureDelegate helloWorld = (showMeasureDelegate)Marshal.GetDelegateForFunctionPointer(GetProcAddress(LinkedDllModule, "showLengescsillapito"), typeof(showMeasureDelegate));
            return helloWorld(workSheet, config, szotar);
        }

        /// <summary>
        /// Returns -1 without a handle. Otherwise it reads the value through getResult before
        /// freeing the library that ShowMeasure loaded.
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
