/*
 * Checks that a hardware key object created with null behaves as absent: zero ID, OldID of -1, and
 * null from Encrypt, Decrypt and from a TIDclass built on it.
 */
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
    }
}
