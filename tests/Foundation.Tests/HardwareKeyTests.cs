using System.Text;
using EldaTo.Hardware.HardwareKey;
using Xunit;

namespace Foundation.Tests
{
    public class HardwareKeyTests
    {
        [Fact]
        public void HaspWithoutKeyReportsNoKeyAndGivesNoTid()
        {
            // As 022 DatabaseHost uses it: the HASP stand-in never has a key.
            using (HardwareKeyHasp key = new HardwareKeyHasp(null))
            {
                Assert.False(key.IsFound);
                Assert.Equal(0UL, key.ID);
                Assert.Equal((int)Distributor.Eldato, key.DistributorID);
                Assert.Equal(-1, key.OldID);
                Assert.Null(key.Encrypt("TID"));
                Assert.Null(key.Decrypt(new byte[16]));
                Assert.Null(new TIDclass(1, 0, key, "3.0.0.0").Enrypt());
            }
        }

        [Fact]
        public void TidTokenParsesBackAndRejectsAChangedChecksum()
        {
            // HardwareKeySoft (no crypto) only carries the token here, to check TIDclass's own format rules.
            HardwareKeySoft key = new HardwareKeySoft(0x1234, 7);
            byte[] tid = new TIDclass(0x21, 0x03, key, "3.1.2.4").Enrypt();

            TIDclass back = TIDclass.Decrypt(key, tid);
            Assert.Equal(0x21, back.ProgramType);
            Assert.Equal(0x03, back.ProgramSubType);
            Assert.Equal(0x1234UL, back.HardwareKey.ID);
            Assert.Equal(7, back.HardwareKey.DistributorID);
            Assert.Equal("3.1.2.4", back.Version.ToString());

            string text = Encoding.UTF8.GetString(tid);
            int at = text.IndexOf("|DATA:") + 6 + 29;
            string changed = text.Substring(0, at) + (text[at] == '0' ? '1' : '0') + text.Substring(at + 1);
            Assert.Null(TIDclass.Decrypt(key, Encoding.UTF8.GetBytes(changed)));
        }
    }
}
