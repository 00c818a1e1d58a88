using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using ClientAppCertificate;
using Newtonsoft.Json;

namespace SignRequestExample
{
    /// <summary>
    /// Builds one request from a PDF and a signature image, sends it to the running server, prints the
    /// reply's Result and Description, and writes the signed file where one comes back.
    /// Usage: SignRequestExample.exe file.pdf signature.png [StatusSend] [TextToFind] [SerialNumber]
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Only the PDF and image paths are required; the three optional arguments fall back to
            // SIGNPDF, ConstantPDF.TextToFind and no serial number.
            if (args.Length < 2)
            {
                Console.WriteLine("Usage: SignRequestExample.exe file.pdf signature.png [StatusSend] [TextToFind] [SerialNumber]");
                return 1;
            }
            CSEncryptDecrypt encryptDecrypt = new CSEncryptDecrypt();
            SignObject request = new SignObject
            {
                StatusSend = args.Length > 2 ? args[2] : "SIGNPDF",
                Filename = Path.GetFileNameWithoutExtension(args[0]),
                Extension = Path.GetExtension(args[0]).TrimStart('.'),
                FileSignEncode = encryptDecrypt.EncodeStringFromByte(File.ReadAllBytes(args[0])).EncodeString,
                ImageSignatureEncode = encryptDecrypt.EncodeStringFromByte(File.ReadAllBytes(args[1])).EncodeString,
                TextToFind = args.Length > 3 ? args[3] : ConstantPDF.TextToFind,
                SerialNumber = args.Length > 4 ? args[4] : null,
                Result = "OK"
            };

            string reply = "";
            using (TcpClient client = new TcpClient("127.0.0.1", 19284))
            {
                NetworkStream stream = client.GetStream();
                // The "$" is added after Base64 encoding, and it is not a Base64 character, so it
                // can never appear inside the payload.
                byte[] message = Encoding.UTF8.GetBytes(encryptDecrypt.Base64Encode(JsonConvert.SerializeObject(request)) + "$");
                stream.Write(message, 0, message.Length);
                byte[] buffer = new byte[65536];
                int read;
                // Reads until the text ends in "$" or the server closes, joining a reply that
                // arrives over several reads.
                while (!reply.EndsWith("$") && (read = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    reply += Encoding.UTF8.GetString(buffer, 0, read);
                }
            }

            // The reply is a SignObject as well; when Result is not OK, its Description carries
            // the server's reason.
            SignObject answer = JsonConvert.DeserializeObject<SignObject>(encryptDecrypt.Base64Decode(reply.TrimEnd('$'), out bool isBase64));
            Console.WriteLine("Result: " + answer.Result);
            Console.WriteLine("Description: " + answer.Description);
            if (!string.IsNullOrEmpty(answer.FileSignedEncode))
            {
                // Example: a.pdf becomes a.Signed.pdf in the same folder.
                string signedPath = Path.ChangeExtension(args[0], ".Signed" + Path.GetExtension(args[0]));
                File.WriteAllBytes(signedPath, encryptDecrypt.DecodeStringFromString(answer.FileSignedEncode).DecodeByte);
                Console.WriteLine("Signed file: " + signedPath);
            }
            // Exit codes are 1 for missing arguments, 2 for any reply whose Result is not OK, and
            // 0 otherwise.
            return answer.Result == "OK" ? 0 : 2;
        }
    }
}
