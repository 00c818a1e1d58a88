/*
 * Turns bytes or text into a Base64 string of AES-encrypted Base64 text and back again, and
 * reports each outcome through ResultFunc. The Encode methods Base64-encode their input, pass that
 * text to Encrypt with a fixed salt, and return the Base64 ciphertext. The Decode methods run
 * Decrypt with the same salt, then Base64-decode the plaintext into both bytes and a UTF-8 string.
 * Encrypt and Decrypt each derive the key anew from the Password field and the salt, so output
 * decrypts only with the same password and salt. Base64Encode and Base64Decode are plain
 * UTF-8/Base64 helpers that sit outside that pipeline.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace ClientAppCertificate
{
    public class CSEncryptDecrypt
    {
        public string Encrypt(string text, string salt)
        {
            try
            {
                    using (var aesAlg = new AesManaged())
                    {
                        // This Rfc2898DeriveBytes constructor runs PBKDF2 with HMAC-SHA1 and 1000
                        // iterations, and it throws if the salt is shorter than 8 bytes; Encrypt
                        // turns that throw into an empty result.
                        var key = new Rfc2898DeriveBytes(Encoding.UTF8.GetString(Password, 0, Password.Length), Encoding.UTF8.GetBytes(salt));
                        // Taking 16 derived bytes makes this AES-128, and Decrypt must request the
                        // same count from the same password and salt to rebuild the key.
                        aesAlg.Key = key.GetBytes(16);
                        // Decrypt sets its IV the same way, and the two must match or the first
                        // block decrypts wrongly.
                        aesAlg.IV = aesAlg.Key;
                        using (var msEncrypt = new System.IO.MemoryStream())
                        {
                            using (var csEncrypt = new CryptoStream(msEncrypt, aesAlg.CreateEncryptor(), CryptoStreamMode.Write))
                            {
                                byte[] toEncryptedArray = Encoding.UTF8.GetBytes(text);
                                Debug.WriteLine("Before encryption text data size: " + text.Length.ToString());
                                Debug.WriteLine("Before encryption byte data size: " + toEncryptedArray.Length.ToString());
                                csEncrypt.Write(toEncryptedArray, 0, toEncryptedArray.Length);
                                // AesManaged defaults to CBC with PKCS7 padding, so this final
                                // flush pads the data up to a multiple of 16 bytes: 5 input bytes
                                // become 16 cipher bytes, which Base64 turns into 24 characters.
                                csEncrypt.FlushFinalBlock();
                            }
                            // This read happens after the CryptoStream is disposed, which also
                            // closes msEncrypt; MemoryStream.ToArray still works on a closed
                            // stream.
                            var encrypted = msEncrypt.ToArray();
                            var resultText = Convert.ToBase64String(encrypted);
                            Debug.WriteLine("Encrypted text data size: " + resultText.Length.ToString());
                            Debug.WriteLine("Encrypted byte data size: " + encrypted.Length.ToString());
                            return resultText;
                        }
                    }

            }
            catch (Exception)
            {
                // Any failure, including a null text or salt, gives an empty string instead of an
                // exception, so callers see no error here.
                return string.Empty;
            }
            
        }

        /// <summary>
        /// Reverses Encrypt, so the text must be Base64 produced with the same password and salt;
        /// unlike Encrypt, this method lets failures reach the caller.
        /// </summary>
        public string Decrypt(string text, string salt)
        {
            try
            {
                using (var aesAlg = new AesManaged())
                {
                    var key = new Rfc2898DeriveBytes(Encoding.UTF8.GetString(Password, 0, Password.Length), Encoding.UTF8.GetBytes(salt));
                    aesAlg.Key = key.GetBytes(16);
                    aesAlg.IV = aesAlg.Key;
                    using (var msDecrypt = new System.IO.MemoryStream())
                    {
                        using (var csDecrypt = new CryptoStream(msDecrypt, aesAlg.CreateDecryptor(), CryptoStreamMode.Write))
                        {
                            var encryptedToBytes = Convert.FromBase64String(text);
                            Debug.WriteLine("Encrypted text data size: " + text.Length.ToString());
                            Debug.WriteLine("Encrypted byte data size: " + encryptedToBytes.Length.ToString());
                            csDecrypt.Write(encryptedToBytes, 0, encryptedToBytes.Length);
                            // Flush does not finish decryption: the last block is decrypted and
                            // its padding checked when the CryptoStream is disposed at the end of
                            // this using block, and that is where a wrong key or corrupt data
                            // throws.
                            csDecrypt.Flush();
                        }
                        // The read comes only after disposal so that the last decrypted block is
                        // included.
                        var decryptedArray = msDecrypt.ToArray();
                        var result = Encoding.UTF8.GetString(decryptedArray, 0, decryptedArray.Length);
                        Debug.WriteLine("After decryption text data size: " + result.Length.ToString());
                        Debug.WriteLine("After decryption byte data size: " + decryptedArray.Length.ToString());
                        return result;
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        public string Base64Encode(string plainText)
        {
            var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(plainText);
            return System.Convert.ToBase64String(plainTextBytes);
        }

        /// <summary>
        /// Returns the decoded UTF-8 text with isBase64 true, or the exception message with
        /// isBase64 false, so read the return value together with the flag; bytes that are not
        /// valid UTF-8 still count as Base64 and decode with replacement characters.
        /// </summary>
        public string Base64Decode(string base64EncodedData, out bool isBase64)
        {
            try
            {
                var base64EncodedBytes = System.Convert.FromBase64String(base64EncodedData);
                var txt = System.Text.Encoding.UTF8.GetString(base64EncodedBytes);
                isBase64 = true;
                return txt;
            }
            catch (Exception ex)
            {
                isBase64 = false;
                return ex.Message;
            }
        }

        /// <summary>
        /// Base64-encodes the raw bytes first so that any binary data can pass through the
        /// text-based Encrypt; for 5 bytes this gives 8 Base64 characters, then 16 cipher bytes,
        /// then a 24-character EncodeString.
        /// </summary>
        public ResultFunc EncodeStringFromByte(byte[] frombyte)
        {
            ResultFunc result = new ResultFunc();
            try
            {
                string mystr = Convert.ToBase64String(frombyte);
                string Encodestr = this.Encrypt(mystr, "YOUR_SALT_HERE");
                // Encrypt returns an empty string instead of throwing, so a failed encryption
                // still arrives here and yields Result OK with an empty EncodeString.
                result.Result = "OK";
                result.Description = null;
                result.EncodeString = Encodestr;
                return result;

            }
            catch (Exception ex)
            {
                result.Result = "ERROR";
                result.Description = ex.Message;
                result.EncodeString = null;
                return result;
            }

        }

        /// <summary>
        /// Runs the same pipeline as EncodeStringFromByte after taking the UTF-8 bytes of
        /// fromstring; a null string throws and is reported as ERROR.
        /// </summary>
        public ResultFunc EncodeStringFromString(string fromstring)
        {
            ResultFunc result = new ResultFunc();
            try
            {
                byte[] toEncodeAsBytes = System.Text.Encoding.UTF8.GetBytes(fromstring);
                string mystr = Convert.ToBase64String(toEncodeAsBytes);
                string Encodestr = this.Encrypt(mystr, "YOUR_SALT_HERE");
                result.Result = "OK";
                result.Description = null;
                result.EncodeString = Encodestr;
                return result;
            }
            catch (Exception ex)
            {
                result.Result = "ERROR";
                result.Description = ex.Message;
                result.EncodeString = null;
                return result;
            }


        }

        /// <summary>
        /// Expects the UTF-8 bytes of an EncodeString value and returns both the original bytes and
        /// their UTF-8 reading; Decrypt errors, such as a wrong salt or input that is not Base64,
        /// are caught here and reported as ERROR.
        /// </summary>
        public ResultFunc DecodeStringFromByte(byte[] frombyte)
        { 
            ResultFunc result = new ResultFunc();
            try
            {
                string str = System.Text.Encoding.UTF8.GetString(frombyte);
                string outstr = this.Decrypt(str, "YOUR_SALT_HERE");
                // The decrypted text is itself the Base64 from the Encode step, so decoding it
                // restores the original bytes.
                byte[] certificatedata = Convert.FromBase64String(outstr);
                string finalstrSign = System.Text.Encoding.UTF8.GetString(certificatedata);
                result.Result = "OK";
                result.Description = null;
                result.DecodeString = finalstrSign;
                result.DecodeByte = certificatedata;
                return result;
            }
            catch (Exception ex)
            {
                result.Result = "ERROR";
                result.Description = ex.Message;
                result.DecodeString = null;
                result.DecodeByte = null;
                return result;
            }


        }

        /// <summary>
        /// Works like DecodeStringFromByte but takes the encrypted Base64 text directly.
        /// </summary>
        public ResultFunc DecodeStringFromString(string fromstring)
        {
            ResultFunc result = new ResultFunc();
            try
            {
                string outstr = this.Decrypt(fromstring, "YOUR_SALT_HERE");
                byte[] certificatedata = Convert.FromBase64String(outstr);
                string finalstrSign = System.Text.Encoding.UTF8.GetString(certificatedata);
                result.Result = "OK";
                result.Description = null;
                result.DecodeString = finalstrSign;
                result.DecodeByte = certificatedata;
                return result;
            }
            catch (Exception ex)
            {
                result.Result = "ERROR";
                result.Description = ex.Message;
                result.DecodeString = null;
                result.DecodeByte = null;
                return result;
            }

        }

        /// <summary>
        /// Encrypt and Decrypt turn these bytes back into a string for key derivation, so changing
        /// this text makes all earlier output undecryptable.
        /// </summary>
        private readonly byte[] Password = Encoding.UTF8.GetBytes("YOUR_KEY_HERE");
    }

    /// <summary>
    /// Result holds OK or ERROR as the methods above set it, and Description holds the exception
    /// message on error; Encode methods fill EncodeString, Decode methods fill DecodeString and
    /// DecodeByte, and the fields a method does not set stay null.
    /// </summary>
    public class ResultFunc
    {
        public string Result { get; set; }
        public string Description { get; set; }
        public string EncodeString { get; set; }
        public string DecodeString { get; set; }
        public byte[] DecodeByte { get; set;}
    }
}
