/*
 * Writes string, int and bool values to a randomly named temporary ini file, reopens it with a new
 * IniFile and reads the values back; the finally deletes the file.
 */
using System.IO;
using EldaTo.Toolbox;
using Xunit;

namespace Foundation.Tests
{
    public class IniFileTests
    {
        [Fact]
        public void WrittenValuesReadBackAndMissingKeysGiveTheDefault()
        {
            var path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".ini");
            try
            {
                var ini = new IniFile(path);
                ini.WriteValue("beallitasok", "ProductLicense", "ABC");
                ini.WriteValue("Nullázás", "FékSzemélyBal", 42);
                ini.WriteValue("Nullázás", "Aktív", true);
                // Rewriting the key must replace the value in place: the Single check at the end
                // shows that no second ProductLicense line was added.
                ini.WriteValue("beallitasok", "ProductLicense", "DEF");

                var again = new IniFile(path);
                Assert.Equal("DEF", again.GetString("BEALLITASOK", "productlicense", ""));
                Assert.Equal(42, again.GetInt32("Nullázás", "FékSzemélyBal", 0));
                Assert.True(again.GetBoolean("Nullázás", "Aktív", false));
                Assert.Equal(12, again.GetInt32("Filter", "VezérlőErő", 12));
                // A stored value that isn't a number yields the default, 7, rather than an
                // exception.
                Assert.Equal(7, again.GetInt32("beallitasok", "ProductLicense", 7));
                Assert.Single(File.ReadAllLines(path), l => l.StartsWith("ProductLicense"));
            }
            finally { File.Delete(path); }
        }
    }
}
