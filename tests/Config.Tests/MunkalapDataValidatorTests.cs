/*
 * Runs the worksheet validator under the hu-HU culture on two copies of one worksheet that differ
 * only in total mass, then restores the thread's culture. The good copy must pass, have its
 * registration number normalised and lose a stale error attribute. The faulty copy must fail with
 * its message in HIBAS_ADATOK.
 */
using System.Globalization;
using System.Threading;
using System.Xml;
using VelteRa3.Utility;
using Xunit;

namespace Config.Tests
{
    public class MunkalapDataValidatorTests
    {
        /// <summary>
        /// OSSZTOMEG holds {0}, filled by string.Format; single-quoted attributes avoid escaping
        /// double quotes in the verbatim string.
        /// </summary>
        const string Worksheet = @"<MUNKALAP><FELULVIZSGALO_HELY IRANYITOSZAM='1111'/><VIZSGALATOK><VIZSGALAT>
  <JARMU RENDSZAM='abc-123' JARMUKATEGORIA_KOD='00205' ELSO_NYILVANTARTASBA_VETEL='2015-03-01' SAJAT_TOMEG='1200' OSSZTOMEG='{0}' TENGELYSZAM='2'>
    <FEK LSZE='58' AE='5.8'>
      <TENGELY JELZES='A' TENGELYCSOPORT='1' FEKERO_FELOSZTAS='60.5'/>
      <TENGELY JELZES='B' TENGELYCSOPORT='2' FEKERO_FELOSZTAS='39.5' ROGZITOFEKES='true'/>
    </FEK>
  </JARMU></VIZSGALAT></VIZSGALATOK></MUNKALAP>";

        [Fact]
        public void GoodWorksheetPassesAndFaultyFieldIsReported()
        {
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // The previous culture is saved first so finally can restore it for later tests on
            // this thread.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("hu-HU");
            try
            {
                XmlDocument good = new XmlDocument();
                good.LoadXml(string.Format(Worksheet, "1700"));
                good.DocumentElement.SetAttribute("HIBAS_ADATOK", "régi hiba");
                Assert.True(MunkalapDataValidator.IsValid(good));
                // abc-123 comes back upper-cased with the hyphen removed.
                Assert.Equal("ABC123", good.SelectSingleNode("//JARMU/@RENDSZAM").Value);
                // A passing check removes the error text set above.
                Assert.False(good.DocumentElement.HasAttribute("HIBAS_ADATOK"));

                XmlDocument faulty = new XmlDocument();
                faulty.LoadXml(string.Format(Worksheet, "50000"));
                Assert.False(MunkalapDataValidator.IsValid(faulty));
                // OSSZTOMEG 50000 against SAJAT_TOMEG 1200 is the only difference from the good
                // copy, so this message comes from the total-mass check.
                Assert.Equal("A jármű össztömege nem hihető.", faulty.DocumentElement.GetAttribute("HIBAS_ADATOK"));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }
    }
}
