/*
 * Pins the HashHelper arguments as the asserts read them. The digest of "abc" comes back as hex. A
 * length of 0 keeps the whole digest, and a positive length keeps that many leading characters (12
 * gives "900150983CD2"). Passing 'A' rather than 'a' gives upper-case hex, and empty text returns
 * the last argument instead of a digest.
 */
using Xunit;

namespace Player.Tests
{
    public class HashHelperTests
    {
        [Fact]
        public void Md5HexMatchesKnownDigestInBothCasesAndCutsToLength()
        {
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", HashHelper.Md5Hex("abc", 0, 'a', null));
            Assert.Equal("900150983CD2", HashHelper.Md5Hex("abc", 12, 'A', null));
            Assert.Equal("a9993e364706816aba3e25717850c26c9cd0d89d", HashHelper.Sha1Hex("abc", 0, 'a', null));
            Assert.Equal("ba7816bf", HashHelper.Sha256Hex("abc", 8, 'a', null));
        }

        [Fact]
        public void EmptyTextGivesTheDefault()
        {
            Assert.Equal("none", HashHelper.Md5Hex("", 0, 'a', "none"));
        }
    }
}
