using System.Globalization;
using System.Threading;
using System.Xml;
using VelteRa3;
using Xunit;

namespace Main.Tests
{
    /// <summary>
    /// The certificate (PrintWindow) reads every printed value through these extensions.
    /// </summary>
    public class ExtensionsTests
    {
        [Fact]
        public void CertificateValuesAreRoundedWithUnitAndMissingOnesStayEmpty()
        {
            Thread.CurrentThread.CurrentCulture = new CultureInfo("hu-HU");
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<MERES ERO='12.36' TIPUS='Hatósági' URES='' HIANY='--'/>");
            XmlNode meres = doc.DocumentElement;

            Assert.Equal("12,4 kN", meres.GetValue("@ERO", 1, "kN"));
            Assert.Equal("12", meres.GetValue("@ERO"));
            Assert.Equal("Hatósági", meres.GetValue("@TIPUS"));
            // Empty, "--" and absent values print nothing, not a lone unit.
            Assert.Null(meres.GetValue("@URES", "kN"));
            Assert.Null(meres.GetValue("@HIANY"));
            Assert.Null(meres.GetValue("@NINCS", "kN"));
            Assert.Equal("MERES", meres.GetName("."));
            Assert.False(meres.Exists("[nem xpath"));

            // A dot-decimal culture reads the stored dot the same way.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
            try { Assert.Equal("12.4 kN", meres.GetValue("@ERO", 1, "kN")); }
            finally { Thread.CurrentThread.CurrentCulture = new CultureInfo("hu-HU"); }
        }
    }
}
