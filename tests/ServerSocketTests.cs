/*
 * Drives the running server as a client would. Requests go out as Base64 JSON closed by "$",
 * either on plain TCP or inside WebSocket text frames after an HTTP upgrade, and replies are read
 * back to their "$". Requests that open the certificate picker are sent on a background task while
 * the test thread answers the picker. Signing never succeeds here, so those tests check the
 * decoded input written to TMP and the reply's error text.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using ClientAppCertificate;
using Newtonsoft.Json;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// The server's socket jobs, each from a client's request on 127.0.0.1:19284.
    /// </summary>
    public partial class ServerTests : IClassFixture<ServerFixture>
    {
        /// <summary>
        /// Expected Description prefix in the text and default signing cases, followed by the
        /// marker text.
        /// </summary>
        private const string PlaceSignature = "Vui lòng xác định vị trí đặt chữ ký số bằng việc thêm chuỗi sau vào file pdf ";
        /// <summary>
        /// Read once for the class; the signing tests compare the file the server decodes into TMP
        /// with these bytes.
        /// </summary>
        private static readonly byte[] Pdf = File.ReadAllBytes("Sample.pdf");
        private static readonly CSEncryptDecrypt Crypto = new CSEncryptDecrypt();
        private readonly ServerFixture server;

        public ServerTests(ServerFixture server)
        {
            this.server = server;
        }

        private static string Request(SignObject sign)
        {
            return Crypto.Base64Encode(JsonConvert.SerializeObject(sign)) + "$";
        }

        /// <summary>
        /// Checks the framing first, so a raw-text reply fails here and shows the reply, rather
        /// than failing later as a JSON error.
        /// </summary>
        private static SignObject Reply(string reply)
        {
            Assert.EndsWith("$", reply);
            string json = Crypto.Base64Decode(reply.TrimEnd('$'), out bool isBase64);
            Assert.True(isBase64, reply);
            return JsonConvert.DeserializeObject<SignObject>(json);
        }

        /// <summary>
        /// Builds a complete signing request whose serial matches the fixture's certificate, so the
        /// serial check passes unless a test overrides it.
        /// </summary>
        private SignObject SignRequest(string status, string filename)
        {
            return new SignObject
            {
                StatusSend = status,
                Filename = filename,
                Extension = "pdf",
                FileSignEncode = Crypto.EncodeStringFromByte(Pdf).EncodeString,
                ImageSignatureEncode = Crypto.EncodeStringFromByte(File.ReadAllBytes("Signature.png")).EncodeString,
                ImageSignWidth = 120,
                ImageSignHeight = 100,
                TextToFind = "[sig]",
                SerialNumber = server.Certificate.SerialNumber,
                Result = "OK"
            };
        }

        /// <summary>
        /// The server replies only after the modal picker closes, so Send runs on a task while this
        /// thread presses the button; Result then waits for the reply.
        /// </summary>
        private string SendAndPick(string request, string button)
        {
            Task<string> reply = Task.Run(() => server.Send(request));
            server.AnswerPicker(button);
            return reply.Result;
        }

        private void AssertHoldsCertificate(string encoded)
        {
            ResultFunc decoded = Crypto.DecodeStringFromString(encoded);
            Assert.Equal("OK", decoded.Result);
            // BitConverter.ToString writes each byte as two hex digits joined by dashes, which
            // keeps Contains aligned on byte boundaries, so the certificate's raw bytes must
            // appear whole in the payload.
            string bytes = BitConverter.ToString(decoded.DecodeByte);
            Assert.Contains(BitConverter.ToString(server.Certificate.RawData), bytes);
        }

        private static string LicenceMessage()
        {
            return Assert.Throws<FormatException>(() => Convert.FromBase64String(ConstantPDF.XMLSerial)).Message;
        }

        [Fact]
        public void PlainTextOtherThanGetCertificateIsReceived()
        {
            // A plain TCP message that is not Base64 gets a bare "Received!$" answer with no JSON.
            Assert.Equal("Received!$", server.Send("hello"));
        }

        [Fact]
        public void UnknownStatusIsAnsweredReceived()
        {
            SignObject reply = Reply(server.Send(Request(new SignObject { StatusSend = "UNKNOWN", Result = "OK" })));

            Assert.Equal("ERROR", reply.Result);
            Assert.Equal("Received!", reply.Description);

            string large = Request(new SignObject { StatusSend = "UNKNOWN", Description = new string('x', 100000), Result = "OK" });
            // About 100000 characters are sent in two halves 500 ms apart, so the server must keep
            // reading until "$" rather than answer the first half.
            Assert.Equal("Received!", Reply(server.Send(large, pauseHalfway: 500)).Description);
        }

        [Fact]
        public void PlainGetCertificateRepliesWithThePickedCertificateOrTheError()
        {
            // The bare command, not wrapped in JSON, is answered with the encoded certificate
            // itself followed by "$".
            string picked = SendAndPick("GETCERITIFICATE", "OK");
            Assert.EndsWith("$", picked);
            AssertHoldsCertificate(picked.TrimEnd('$'));

            string cancelled = SendAndPick("GETCERITIFICATE", "Cancel");
            // On Cancel, the reply may be the runtime's message for indexing an empty collection
            // or the server's own prompt; either is accepted.
            string error = Assert.ThrowsAny<ArgumentException>(() => new X509Certificate2Collection()[0]).Message;
            Assert.Contains(cancelled, new[] { error + "$", "Vui lòng chọn chứng thư số$" });
        }

        [Fact]
        public void GetCertificateStatusRepliesWithThePickedCertificateOrAnError()
        {
            string request = Request(new SignObject { StatusSend = "GETCERITIFICATE", Result = "OK" });

            SignObject picked = Reply(SendAndPick(request, "OK"));
            Assert.Equal("OK", picked.Result);
            AssertHoldsCertificate(picked.CertificateObjectEncode);

            SignObject cancelled = Reply(SendAndPick(request, "Cancel"));
            Assert.Equal("ERROR", cancelled.Result);
            Assert.Null(cancelled.CertificateObjectEncode);
        }

        [Theory]
        [InlineData("SIGNPDF", false, "text")]
        [InlineData("SIGNPDFTRUONGPHONG", false, "default")]
        [InlineData("SIGNPDFFLASHED", false, "default")]
        [InlineData("SIGNPDFLANHDAO", false, "licence")]
        [InlineData("SIGNPDFVANTHU", false, "text")]
        [InlineData("SIGNPDFVANTHUVACAPSO", false, "text")]
        [InlineData("SIGNPDFVANTHUVACAPSO", true, "licence")]
        public void SigningDecodesThePdfAndEndsAtThePdfLibraryLicence(string status, bool withPoints, string expected)
        {
            // The GUID lets Single below find only this case's decoded file, even though all cases
            // share TMP.
            string filename = "doc-" + status + "-" + withPoints + "-" + Guid.NewGuid().ToString("N");
            SignObject request = SignRequest(status, filename);
            if (withPoints)
            {
                request.SignDate = "14/12/2026";
                // With this point and a sign date, SIGNPDFVANTHUVACAPSO reaches the licence error
                // instead of the marker message it gives without them.
                request.listPagePointFounds = "{\"Result\":\"OK\",\"PagePointFounds\":[{\"Page\":1,\"Points\":[{\"TextToFind\":\"[sig]\",\"X\":40,\"Y\":100}]}]}";
            }

            SignObject reply = Reply(SendAndPick(Request(request), "OK"));

            // The decoded PDF is named with a prefix and a dash before the request's file name,
            // and it must match Sample.pdf byte for byte.
            string decoded = Directory.GetFiles(Path.Combine(Directory.GetCurrentDirectory(), "TMP"), "*-" + filename + ".pdf").Single();
            Assert.Equal(Pdf, File.ReadAllBytes(decoded));
            Assert.Equal("ERROR", reply.Result);
            // The text case expects the prefix plus [sig], the default case the prefix plus
            // ConstantPDF.TextToFind, and the licence case the licence message.
            Assert.Equal(expected == "text" ? PlaceSignature + "[sig]" : expected == "default" ? PlaceSignature + ConstantPDF.TextToFind : LicenceMessage(), reply.Description);
            Assert.Null(reply.FileSignedEncode);
        }

        [Fact]
        public void SigningWithAnotherCertificateSerialIsRefused()
        {
            SignObject request = SignRequest("SIGNPDF", "doc-other-serial");
            // A serial that differs from the picked certificate's serial is refused even though OK
            // was pressed.
            request.SerialNumber = "0123456789";

            SignObject reply = Reply(SendAndPick(Request(request), "OK"));

            Assert.Equal("ERROR", reply.Result);
            Assert.Equal("Vui lòng chọn đúng chứng thư số đã thiết lập trong tài khoản.", reply.Description);
        }

        [Fact]
        public void SigningWithRecordedPointsRejectsADateNotInDayMonthYear()
        {
            SignObject request = SignRequest("SIGNPDFVANTHUVACAPSO", "doc-bad-date");
            request.SignDate = "2026-12-14";
            request.listPagePointFounds = "{\"Result\":\"OK\",\"PagePointFounds\":[]}";

            SignObject reply = Reply(SendAndPick(Request(request), "OK"));

            Assert.Equal("ERROR", reply.Result);
            Assert.Equal("Không đúng định dạng ngày tháng dd/MM/yyyy", reply.Description);
        }

        private static byte[] MaskedFrame(string text)
        {
            int length = Encoding.UTF8.GetByteCount(text);
            // Client frames set the mask bit 0x80. Payloads over 125 bytes use 126 and a 16-bit
            // big-endian length, which is enough for the 30000-character request below.
            byte[] header = length <= 125
                ? new byte[] { 0x81, (byte)(0x80 | length) }
                : new byte[] { 0x81, 0x80 | 126, (byte)(length >> 8), (byte)length };
            return FrameTests.Masked(header, text);
        }

        private string BrowserSend(string text, out string handshake, int pauseHalfway = 0)
        {
            string reply = "";
            using (TcpClient client = server.Connect())
            {
                NetworkStream stream = client.GetStream();
                byte[] upgrade = Encoding.ASCII.GetBytes("GET / HTTP/1.1\r\nHost: 127.0.0.1:19284\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Key: dGhlIHNhbXBsZSBub25jZQ==\r\nSec-WebSocket-Version: 13\r\n\r\n");
                stream.Write(upgrade, 0, upgrade.Length);
                handshake = "";
                // Reads one byte at a time up to the blank line, so no byte of the first reply
                // frame is taken as part of the handshake.
                while (!handshake.EndsWith("\r\n\r\n"))
                {
                    handshake += (char)stream.ReadByte();
                }
                ServerFixture.Write(stream, MaskedFrame(text), pauseHalfway);
                // The reply may span several unmasked final text frames (0x81), which are joined
                // until the text ends in "$".
                while (!reply.EndsWith("$"))
                {
                    Assert.Equal(0x81, stream.ReadByte());
                    int length = stream.ReadByte();
                    if (length == 126)
                    {
                        length = (stream.ReadByte() << 8) | stream.ReadByte();
                    }
                    byte[] payload = new byte[length];
                    for (int read = 0; read < length;)
                    {
                        // Read may return fewer bytes than asked, so this loops until the whole
                        // payload has arrived.
                        read += stream.Read(payload, read, length - read);
                    }
                    reply += Encoding.UTF8.GetString(payload);
                }
            }
            ServerFixture.WaitFor(() => server.Status == ServerFixture.Waiting);
            return reply;
        }

        [Fact]
        public void BrowserHandshakeThenRequestIsAnsweredInTextFrames()
        {
            string reply = BrowserSend(Request(new SignObject { StatusSend = "UNKNOWN", Result = "OK" }), out string handshake);

            Assert.StartsWith("HTTP/1.1 101 Switching Protocols\r\n", handshake);
            // This is the accept value the WebSocket standard derives from the key above: Base64
            // of SHA-1 over the key plus a fixed GUID.
            Assert.Contains("Sec-WebSocket-Accept: s3pPLMBiTxaQ9kYGzzhZRbK+xOo=\r\n", handshake);
            Assert.Equal("Received!", Reply(reply).Description);

            string large = Request(new SignObject { StatusSend = "UNKNOWN", Description = new string('x', 30000), Result = "OK" });
            Assert.Equal("Received!", Reply(BrowserSend(large, out handshake, pauseHalfway: 500)).Description);
        }

        [Fact]
        public void BrowserFrameNamingARequestFileInTmpIsAnsweredAsThatRequest()
        {
            string file = Path.Combine(Directory.CreateDirectory("TMP").FullName, "browser-request.txt");
            // The file holds the request without its "$", and the frame carries only the file's
            // path, in a ResultFunc Description.
            File.WriteAllText(file, Request(new SignObject { StatusSend = "FROMFILE", Result = "OK" }).TrimEnd('$'));
            string frame = JsonConvert.SerializeObject(new ResultFunc { Result = "OK", Description = file });

            SignObject reply = Reply(BrowserSend(frame, out string handshake));

            Assert.Equal("FROMFILE", reply.StatusSend);
            Assert.Equal("Received!", reply.Description);

            string outside = Path.GetFullPath("browser-request.txt");
            File.Copy(file, outside, true);
            // The same request copied outside TMP must be refused by name.
            string refused = BrowserSend(JsonConvert.SerializeObject(new ResultFunc { Result = "OK", Description = outside }), out handshake).TrimEnd('$');
            string json = Crypto.Base64Decode(refused, out bool isBase64);
            // The refusal may come as Base64 JSON or as raw text, so the message is looked for in
            // whichever form arrived.
            Assert.Contains("Invalid file name: " + outside, isBase64 ? json : refused);
        }
    }
}
