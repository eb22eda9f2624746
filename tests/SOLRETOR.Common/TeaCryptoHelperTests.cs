/*
 * Checks the TEA helper's round trip: text encrypts to a lower-case hex string and decrypts back
 * with the same key. The key is padded with spaces, or cut, to 16 characters. Empty text or an
 * empty key throws an ArgumentException.
 */
using System;
using SOLRETOR.Common.Helpers;
using Xunit;

namespace SmallParsingPluginsSuite.Tests.SOLRETORCommon
{
    public class TeaCryptoHelperTests
    {
        // Expected hex worked out by hand-coding TEA (32 rounds, one byte per half-block,
        // key padded with spaces to 16 characters, little-endian words)
        [Fact]
        public void EncryptsOddLengthTextToHexAndDecryptsBack()
        {
            var hex = TeaCryptoHelper.EncryptStringToHexString("abc", "secret");

            // Three characters give 32 hex digits, that is, two blocks.
            Assert.Equal("57d085af7269d262f7bb41ac20a2d903", hex);
            Assert.Equal("abc", TeaCryptoHelper.DecryptHexStringToString(hex, "secret"));
        }

        [Fact]
        public void EvenLengthTextKeepsItsLastCharacter()
        {
            var hex = TeaCryptoHelper.EncryptStringToHexString("abcd", "secret");

            // The first 16 hex digits match those of abc, since both texts start with ab.
            Assert.Equal("57d085af7269d262880346c250e637b9", hex);
            Assert.Equal("abcd", TeaCryptoHelper.DecryptHexStringToString(hex, "secret"));
        }

        [Fact]
        public void KeyIsPaddedWithSpacesAndCutAtSixteen()
        {
            // Trailing spaces up to 16 characters give the same result as the padding.
            Assert.Equal(TeaCryptoHelper.EncryptStringToHexString("abc", "secret"),
                         TeaCryptoHelper.EncryptStringToHexString("abc", "secret          "));
            // Characters past the 16th are ignored.
            Assert.Equal(TeaCryptoHelper.EncryptStringToHexString("abc", "0123456789abcdef"),
                         TeaCryptoHelper.EncryptStringToHexString("abc", "0123456789abcdefXYZ"));
        }

        [Fact]
        public void OtherKeyDoesNotDecrypt()
        {
            var hex = TeaCryptoHelper.EncryptStringToHexString("abc", "secret");

            // Changing the case of one key letter is enough to break decryption.
            Assert.NotEqual("abc", TeaCryptoHelper.DecryptHexStringToString(hex, "secreT"));
        }

        [Fact]
        public void EmptyTextOrKeyIsRefused()
        {
            Assert.Throws<ArgumentException>(() => TeaCryptoHelper.EncryptStringToHexString(string.Empty, "secret"));
            Assert.Throws<ArgumentException>(() => TeaCryptoHelper.EncryptStringToHexString("abc", string.Empty));
        }
    }
}
