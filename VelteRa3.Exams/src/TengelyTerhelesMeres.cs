/*
 * Defines an exam that runs in the WinWeight dialog instead of a native library. It shows owner
 * and vehicle controls and requires BRAKE_0 on the work sheet.
 */
using System.Collections.Generic;
using EldaTo.Xml;
using VelteRa.Common;

namespace VelteRa3.Exams
{
    public class TengelyTerhelesMeres : IExam
    {
        public TengelyTerhelesMeres()
        {
        }

        public string MeasureName()
        {
            return "Tengelyterhelés-mérés";
        }

        public int RequiredAccessLevel()
        {
            return 50;
        }

        public System.Collections.Generic.Dictionary<string, UserControlWithXml> DataSheet()
        {
            System.Collections.Generic.Dictionary<string, UserControlWithXml> dataSheet = new System.Collections.Generic.Dictionary<string, UserControlWithXml>();
            dataSheet.Add("Tulajdonos adatai", new UIOwnerData());
            dataSheet.Add("Jármű adatai", new UIVehicleData());
            return dataSheet;
        }

        /// <summary>
        /// Returns whatever CheckData appends for BRAKE_0, or an empty string.
        /// </summary>
        public string DataIsValid(XmlExtendedDocument workSheet)
        {
            string badData = "";

            MunkalapDataChecker dataChecker = new MunkalapDataChecker(workSheet);

            dataChecker.CheckData(VehicleData.BRAKE_0, ref badData);

            return badData;
        }

        public string MeasureStartable(XmlExtendedDocument workSheet, XmlExtendedDocument config)
        {
            return "";
        }

        /// <summary>
        /// ShowDialog blocks until the dialog closes, and the resultXML it then holds is returned.
        /// The config and szotar arguments are not used.
        /// </summary>
        public XmlExtendedDocument Measure(XmlExtendedDocument workSheet, XmlExtendedDocument config, XmlExtendedDocument szotar)
        {
            WinWeight winWeight = new WinWeight(workSheet, false);
            winWeight.ShowDialog();
            return winWeight.resultXML;
        }
    }
}
