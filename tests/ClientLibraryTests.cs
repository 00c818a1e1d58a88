/*
 * Checks that CSEncryptDecrypt round-trips both bytes and text, and that Decrypt needs the salt
 * Encrypt used. It also checks which bad inputs give an ERROR result, which give a returned
 * message and which throw a CryptographicException.
 */
using System.Security.Cryptography;
using System.Text;
using ClientAppCertificate;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// CSEncryptDecrypt, the encryption that clients and the server share for files in requests.
    /// </summary>
    public class ClientLibraryTests
    {
        private readonly CSEncryptDecrypt crypto = new CSEncryptDecrypt();

        [Fact]
        public void EncodedBytesAndTextDecodeBack()
        {
            // Includes 0x00 and 0xFF, so bytes that are not valid text must also survive the round
            // trip.
            byte[] file = { 0x25, 0x50, 0x44, 0x46, 0x00, 0xFF, 0x10 };
            ResultFunc encoded = crypto.EncodeStringFromByte(file);
            Assert.Equal("OK", encoded.Result);
            Assert.Equal(file, crypto.DecodeStringFromString(encoded.EncodeString).DecodeByte);

            string text = "Chứng thư số ký";
            ResultFunc encodedText = crypto.EncodeStringFromString(text);
            // Decodes from the UTF-8 bytes of the encoded string, which covers the byte-input
            // overload with non-ASCII text.
            ResultFunc decodedText = crypto.DecodeStringFromByte(Encoding.UTF8.GetBytes(encodedText.EncodeString));
            Assert.Equal("OK", decodedText.Result);
            Assert.Equal(text, decodedText.DecodeString);
        }

        [Fact]
        public void EncryptThenDecryptWithTheSameSaltGivesTheTextBack()
        {
            string encrypted = crypto.Encrypt("ký số", "salt-one");

            Assert.NotEqual("ký số", encrypted);
            Assert.Equal("ký số", crypto.Decrypt(encrypted, "salt-one"));
        }

        [Fact]
        public void Base64DecodeOfTextThatIsNotBase64GivesTheErrorMessage()
        {
            string message = crypto.Base64Decode("not base64!", out bool isBase64);

            Assert.False(isBase64);
            // The expected text is taken from the runtime's own FormatException, so the check does
            // not depend on the exact wording.
            Assert.Equal(Assert.Throws<System.FormatException>(() => System.Convert.FromBase64String("not base64!")).Message, message);
        }

        [Fact]
        public void DecryptWithAnotherSaltOrOfTextEncryptDidNotMakeThrows()
        {
            string encrypted = crypto.Encrypt("ký số", "salt-one");

            // ThrowsAny also accepts subclasses, so either failure may surface as any
            // CryptographicException type.
            Assert.ThrowsAny<CryptographicException>(() => crypto.Decrypt(encrypted, "salt-two"));
            Assert.ThrowsAny<CryptographicException>(() => crypto.Decrypt("not encrypted", "salt-one"));
        }

        [Fact]
        public void DecodeOfEncryptedTextThatIsNotBase64OrOfTextThatDoesNotDecryptIsAnError()
        {
            // Decoding is expected to report ERROR with DecodeByte null instead of throwing, even
            // for text that Encrypt produced.
            ResultFunc decoded = crypto.DecodeStringFromString(crypto.Encrypt("not base64!", "YOUR_SALT_HERE"));

            Assert.Equal("ERROR", decoded.Result);
            Assert.Null(decoded.DecodeByte);

            string encoded = crypto.EncodeStringFromByte(new byte[] { 1, 2, 3 }).EncodeString;
            // Example: the encoding of three bytes keeps all but its last four characters, which
            // become AAA=, so the payload no longer matches what was encoded.
            ResultFunc tampered = crypto.DecodeStringFromString(encoded.Substring(0, encoded.Length - 4) + "AAA=");
            Assert.Equal("ERROR", tampered.Result);
            Assert.Null(tampered.DecodeByte);
            Assert.Equal("ERROR", crypto.DecodeStringFromByte(Encoding.UTF8.GetBytes("not encrypted")).Result);
        }
    }
}
