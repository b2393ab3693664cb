/*
 * Checks Crypto's key-and-salt Rijndael encryption of strings and streams, and its Base64 test,
 * using one fixed key and salt.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Xunit;

namespace Fenrirex.PasswordAuditTool.Tests
{
    public class CryptoTests
    {
        private const string KEY = "correct horse";
        private const string SALT = "battery staple";

        [Fact]
        public void TextRoundTripsOnlyWithTheSameKeyAndSalt()
        {
            var cipher = Crypto.EncryptRijndael("P@ssw0rd audit", KEY, SALT);

            Assert.True(Crypto.IsBase64String(cipher));
            Assert.Equal("P@ssw0rd audit", Crypto.DecryptRijndael(cipher, KEY, SALT));
            // ThrowsAny accepts any CryptographicException subtype, so a wrong salt must make
            // decryption fail rather than return other text.
            Assert.ThrowsAny<CryptographicException>(() => Crypto.DecryptRijndael(cipher, KEY, "another salt"));
        }

        [Fact]
        public void DecryptRefusesEmptyAndNonBase64Text()
        {
            Assert.Throws<ArgumentNullException>(() => Crypto.DecryptRijndael("", KEY, SALT));
            // Assert.Throws needs the exact type, so non-Base64 input must raise a plain
            // Exception, not a subclass.
            var e = Assert.Throws<Exception>(() => Crypto.DecryptRijndael("not base64!", KEY, SALT));
            Assert.Contains("not base64 encoded", e.Message);
        }

        [Fact]
        public void StreamRoundTrips()
        {
            var encrypted = new MemoryStream();
            Crypto.EncryptRijndael(new MemoryStream(Encoding.UTF8.GetBytes("line one\nline two")), encrypted, KEY, SALT);

            var result = new MemoryStream();
            // ToArray puts the written bytes into a fresh stream at position 0, because the
            // encrypted stream is left at its end after writing.
            Crypto.DecryptRijndael(new MemoryStream(encrypted.ToArray()), result, KEY, SALT);

            Assert.Equal("line one\nline two", Encoding.UTF8.GetString(result.ToArray()));
        }

        /// <summary>
        /// Spaces around a valid string are accepted, seven characters fail the length check, and
        /// '$' fails the alphabet check.
        /// </summary>
        [Theory]
        [InlineData(" QUJDRA== ", true)]
        [InlineData("QUJDRA=", false)]
        [InlineData("QU$DRA==", false)]
        public void IsBase64StringChecksLengthAndAlphabet(string value, bool expected)
        {
            Assert.Equal(expected, Crypto.IsBase64String(value));
        }
    }
}
