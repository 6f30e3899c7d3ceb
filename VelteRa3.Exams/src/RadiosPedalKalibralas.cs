/*
 * Defines an exam with no data entry and no checks: DataSheet is empty, and both validation
 * methods return an empty string. It runs in the showRadiosPedalKalibralas export of
 * vizsgasor.dll. ShowMeasure keeps the library handle that GetMeasureResult reads and then frees,
 * so the calls must come in that order.
 */
using EldaTo.Xml;
using VelteRa.Common;
using System.Runtime.InteropServices;

namespace VelteRa3.Exams
{
    public class RadiosPedalKalibralas : DelphiExam
    {
        /// <summary>
        /// Handle set by ShowMeasure and freed by GetMeasureResult. It is zero before a load or
        /// after a failed LoadLibrary.
        /// </summary>
        private int LinkedDllModule; //vizsgasor dll

        public RadiosPedalKalibralas() : base()
        {
        }

        public override string MeasureName()
        {
            return "Rádiós pedál kalibrálás";
        }

        public override int RequiredAccessLevel()
        {
            return 50;
        }

        public override System.Collections.Generic.Dictionary<string, UserControlWithXml> DataSheet()
        {
            System.Collections.Generic.Dictionary<string, UserControlWithXml> dataSheet = new System.Collections.Generic.Dictionary<string, UserControlWithXml>();
            return dataSheet;
        }

        public override string DataIsValid(XmlExtendedDocument workSheet)
        {
            return "";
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
        /// showRadiosPedalKalibralas called with the three byte arrays.
        /// </summary>
        protected override int ShowMeasure(byte[] workSheet, byte[] config, byte[] szotar)
        {
            LinkedDllModule = LoadLibrary(App.ExeDir + "\\inherited\\vizsgasor.dll");
            if (LinkedDllModule == 0) return -1;
            showMeasureDelegate helloWorld = (showMeasureDelegate)Marshal.GetDelegateForFunctionPointer(GetProcAddress(LinkedDllModule, "showRadiosPedalKalibralas"), typeof(showMeasureDelegate));
            return helloWorld(workSheet, config, szotar);
        }

        /// <summary>
        /// Returns -1 without a handle. Otherwise it reads the value through getResult and then
        /// frees the library.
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
