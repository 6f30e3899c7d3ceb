/*
 * Defines an exam that runs in managed code instead of a native library. It shows owner, vehicle
 * and brake controls and accepts any work sheet and configuration. Measure runs a
 * FutomuMeresVezerlo over the three documents.
 */
using System.Collections.Generic;
using System.Xml;
using EldaTo.Xml;
using VelteRa.Common;

namespace VelteRa3.Exams
{
    public class FutomuMeres : IExam
    {
        public string MeasureName()
        {
            return "Kerékösszetartás mérés";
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
            dataSheet.Add("Fékadatok", new UIBrakeData());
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
        /// A null document from Run gives a null return. Otherwise the root element's XML is loaded
        /// into a fresh XmlExtendedDocument, so the returned document is separate from the one Run
        /// produced.
        /// </summary>
        public XmlExtendedDocument Measure(XmlExtendedDocument workSheet, XmlExtendedDocument config, XmlExtendedDocument szotar)
        {
            XmlDocument result = new FutomuMeresVezerlo(workSheet, config, szotar).Run();
            XmlExtendedDocument meresEredmeny = new XmlExtendedDocument();
            if (result == null) meresEredmeny = null;
            else meresEredmeny.LoadXml(result.DocumentElement.OuterXml);
            return meresEredmeny;
        }
    }
}
