/*
 * Checks that named ASCII members give their symbols: the Euro sign through ToString, the
 * trademark sign as a char, and ETB unchanged.
 */
using EldaTo.Toolbox;
using Xunit;

namespace Foundation.Tests
{
    public class ASCIITests
    {
        [Fact]
        public void NamedCharactersGiveTheirSymbolsAndControlsStayAsTheyAre()
        {
            Assert.Equal("€", ASCII._128_Euro.ToString());
            Assert.Equal('\u2122', (char)ASCII._153_Trademark);
            Assert.Equal("\u0017", ASCII._23_ETB.ToString());
        }
    }
}
