/*
 * Checks the licence helpers: the CRC32 of a temporary file against a fixed value, and that an
 * arbitrary product key is refused and yields no functions.
 */
using System.IO;
using EldaTo.License;
using Xunit;

namespace Config.Tests
{
    public class LicenceTests
    {
        [Fact]
        public void CRC32OfAKnownFile()
        {
            // GetTempFileName creates the file; finally removes it even when the assertion fails.
            string path = Path.GetTempFileName();
            File.WriteAllText(path, "123456789");
            try
            {
                // 0xCBF43926 is the standard CRC-32 check value of the ASCII text 123456789.
                Assert.Equal(0xCBF43926u, new CRC32().GetCRC32(path));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void SoftwareKeyRefusesALicence()
        {
            Assert.False(SoftwareKey.ValidateProductLicense("ABCD-EFGH-IJKL-MNOP"));
            Assert.Empty(SoftwareKey.ReadFunctionsFromEndCode("ABCD-EFGH-IJKL-MNOP"));
        }
    }
}
