/*
 * Defines an exam with no data entry or checks. It opens the same WinWeight dialog as
 * TengelyTerhelesMeres, but with its flag set to true.
 */
using System.Collections.Generic;
using EldaTo.Xml;
using VelteRa.Common;

namespace VelteRa3.Exams
{
    public class TengelyTerhelesNullazas : IExam
    {
        public TengelyTerhelesNullazas()
        {
        }

        public string MeasureName()
        {
            return "Tengelyterhelés-mérő nullázás";
        }

        public int RequiredAccessLevel()
        {
            return 50;
        }

        public System.Collections.Generic.Dictionary<string, UserControlWithXml> DataSheet()
        {
            System.Collections.Generic.Dictionary<string, UserControlWithXml> dataSheet = new System.Collections.Generic.Dictionary<string, UserControlWithXml>();
            return dataSheet;
        }

        public string DataIsValid(XmlExtendedDocument workSheet)
        {
            return "";
        }

        public string MeasureStartable(XmlExtendedDocument workSheet, XmlExtendedDocument config)
        {
            return "";
        }

        /// <summary>
        /// Blocks in ShowDialog and returns resultXML afterwards. Only the work sheet is passed to
        /// the dialog.
        /// </summary>
        public XmlExtendedDocument Measure(XmlExtendedDocument workSheet, XmlExtendedDocument config, XmlExtendedDocument szotar)
        {
            WinWeight winWeight = new WinWeight(workSheet, true);
            winWeight.ShowDialog();
            return winWeight.resultXML;
        }
    }
}
