#region

using System.Collections.Generic;
using VelteRa.Common;
using EldaTo.Xml;

#endregion

namespace VelteRa3.Exams
{
    /// <summary>
    /// Tachograph check. Only the total type field is validated, then TachoMeresVezerlo runs.
    /// </summary>
    public class Tachograf : IExam
    {
        public string MeasureName()
        {
            return "Tachográf-vizsgálat";
        }


        public int RequiredAccessLevel()
        {
            return 50;
        }

        public Dictionary<string, UserControlWithXml> DataSheet()
        {
            return new Dictionary<string, UserControlWithXml>
            {
                {"Tulajdonos adatai", new UIOwnerData()},
                {"Jármű adatai", new UIVehicleData()}
            };
        }

        /// <summary>
        /// Munkalap adatok helyességének ellenőrzése
        /// </summary>
        /// <param name="workSheet">Munkalap</param>
        /// <returns>Üres string ha minden helyes, eredeti üzenet ha helytelen</returns>
        public string DataIsValid(XmlExtendedDocument workSheet)
        {
            string message = "";
            MunkalapDataChecker checker = new MunkalapDataChecker(workSheet);

            // The total type is the only work sheet field this check requires.
            checker.CheckData(VehicleData.TipusOssz, ref message);

            return message;
        }

        /// <summary>
        /// Annak ellenőrzése, hogy alkalmazható-e a mérési módszer adott esetben
        /// </summary>
        /// <param name="workSheet">Munkalap</param>
        /// <param name="config">Konfigurációs fájl</param>
        /// <returns>Üres string ha lehet mérni, nem üres string ha nem</returns>
        public string MeasureStartable(XmlExtendedDocument workSheet, XmlExtendedDocument config)
        {
            // There are no config or work sheet preconditions, so this always returns an empty
            // string and the check can always start.
            return "";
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
            // A null result means the controller stopped the measurement, and null is returned so
            // the caller discards it.
            System.Xml.XmlDocument result = new TachoMeresVezerlo(workSheet, config, szotar).Run();
            var xml = new XmlExtendedDocument();
            if (result == null)
            {
                xml = null;
            }
            else
            {
                // Only the document element is copied, into a new extended document.
                xml.LoadXml(result.DocumentElement.OuterXml);
            }
            return xml;
        }
    }
}
