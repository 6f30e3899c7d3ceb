#region

using System.Collections.Generic;
using VelteRa.Common;
using EldaTo.Xml;

#endregion

namespace VelteRa3.Exams
{
    /// <summary>
    /// Shock absorber diagnostics. Only the suspension data is checked, then LengDiagMeresVezerlo
    /// runs.
    /// </summary>
    public class LengDiag : IExam
    {
        public string DataIsValid(XmlExtendedDocument workSheet)
        {
            string message = "";
            MunkalapDataChecker checker = new MunkalapDataChecker(workSheet);

            // Suspension is the only field the measurement needs from the work sheet.
            checker.CheckData(VehicleData.Felfuggesztes, ref message);

            return message;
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
        /// Mérés vezérlőjének elindítása
        /// </summary>
        /// <param name="workSheet">Munkalap</param>
        /// <param name="config">Konfigurációs fájl</param>
        /// <param name="szotar">Szótár (hálózati helyen található)</param>
        /// <returns>Visszatérési érték, null ha hiba történt és megszakítjuk a mérést</returns>
        public XmlExtendedDocument Measure(XmlExtendedDocument workSheet, XmlExtendedDocument config, XmlExtendedDocument szotar)
        {
            // A null result from the controller aborts the measurement, and null is passed back to
            // the caller.
            System.Xml.XmlDocument result = new LengDiagMeresVezerlo(workSheet, config, szotar).Run();
            var xml = new XmlExtendedDocument();
            if (result == null)
            {
                xml = null;
            }
            else
            {
                // Copied into an XmlExtendedDocument, which is the type the caller expects.
                xml.LoadXml(result.DocumentElement.OuterXml);
            }
            return xml;
        }

        public string MeasureName()
        {
            return "Lengéscsillapító diagnosztika";
        }

        /// <summary>
        /// Visszaadja, hogy lehet-e mérni
        /// </summary>
        /// <param name="workSheet">Munkalap</param>
        /// <param name="config">Konfigurációs fájl</param>
        /// <returns>Üres string ha lehet, nem üres ha nem</returns>
        public string MeasureStartable(XmlExtendedDocument workSheet, XmlExtendedDocument config)
        {
            // There are no config preconditions, so this always allows the measurement to start.
            return "";
        }

        public int RequiredAccessLevel()
        {
            return 50;
        }
    }
}
