/*
 * Runs the brake bench braking step through a native library: ShowMeasure loads vizsgasor.dll from
 * the inherited folder under App.ExeDir and calls its exported showFekBefekezes with the
 * worksheet, config and dictionary as byte arrays. GetMeasureResult then calls the export
 * getResult in the same module with a worksheet pointer and frees the library. The two methods
 * share the module handle in LinkedDllModule, so ShowMeasure has to run first on the same
 * instance. If it has not run, or loading failed, GetMeasureResult returns -1.
 */
#region

using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using VelteRa.Common;
using VelteRa3.Config;
using EldaTo.Xml;

#endregion

namespace VelteRa3.Exams
{
    public class FekBefekezes : DelphiExam
    {
        /// <summary>
        /// Holds the handle that LoadLibrary returns in ShowMeasure. It stays zero until a load
        /// succeeds, and both native calls return -1 while it is zero.
        /// </summary>
        private int LinkedDllModule = 0;

        public override string MeasureName()
        {
            return "Fékpad befékezés";
        }


        public override int RequiredAccessLevel()
        {
            return 50;
        }

        public override Dictionary<string, UserControlWithXml> DataSheet()
        {
            return new Dictionary<string, UserControlWithXml>();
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

        protected override int ShowMeasure(byte[] workSheet, byte[] config, byte[] szotar)
        {
            LinkedDllModule = LoadLibrary(App.ExeDir + "\\inherited\\vizsgasor.dll");

            if (LinkedDllModule == 0)
                return -1;

            showMeasureDelegate delegat =
                (showMeasureDelegate)System.Runtime.InteropServices.Marshal.GetDelegateForFunctionPointer(GetProcAddress(LinkedDllModule, "showFekBefekezes"), typeof(showMeasureDelegate));
            return delegat(workSheet, config, szotar);
        }

        protected override unsafe int GetMeasureResult(byte* munkalap)
        {
            if (LinkedDllModule == 0)
                return -1;

            getResultDelegate delegat =
                (getResultDelegate)System.Runtime.InteropServices.Marshal.GetDelegateForFunctionPointer(GetProcAddress(LinkedDllModule, "getResult"), typeof(getResultDelegate));
            int result = delegat(munkalap);

            // The library is released only after getResult has returned its value, so a run needs
            // both ShowMeasure and GetMeasureResult, in that order.
            FreeLibrary(LinkedDllModule);

            return result;
        }
    }
}
