/*
 * Tests for RfCrypto: text encrypted with a key, and optionally with a salt and a fourth argument,
 * must decrypt back to the same text when given the same arguments.
 */
using Common;
using Xunit;

namespace IxreVex.Tests
{
    public class RfCryptoTests
    {
        [Fact]
        public void EncryptedTextDecryptsToTheSameText()
        {
            // The four-argument pair must round-trip when every argument matches.
            var withSalt = RfCrypto.Encrypt("hello", "key", "some salt", "0123456789abcdef");
            Assert.Equal("hello", RfCrypto.Decrypt(withSalt, "key", "some salt", "0123456789abcdef"));

            var withDefaults = RfCrypto.Encrypt("hello", "key");
            Assert.Equal("hello", RfCrypto.Decrypt(withDefaults, "key"));
        }

        [Fact]
        public void DecryptRejectsTextWithoutTheMarker()
        {
            // The two-argument Encrypt adds no marker; the four-argument Decrypt requires it.
            Assert.ThrowsAny<System.Exception>(() => RfCrypto.Decrypt(RfCrypto.Encrypt("hello", "key"), "key", "SALT_KEY_PLACEHOLDER", null));
        }
    }
}
