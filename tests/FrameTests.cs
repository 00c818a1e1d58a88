/*
 * Checks the form's static WebSocket helpers against hand-built frames in each length form: 7-bit,
 * 16-bit after 126, and 64-bit after 127.
 */
using System.Linq;
using System.Text;
using ServerAppCertificate;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// The form's public WebSocket frame helpers.
    /// </summary>
    public class FrameTests
    {
        /// <summary>
        /// Client frames must be masked. The four mask bytes follow the header, and payload byte i
        /// is XORed with mask[i % 4]; for example, byte 5 uses mask[1].
        /// </summary>
        internal static byte[] Masked(byte[] header, string text)
        {
            byte[] mask = { 0x37, 0xFA, 0x21, 0x3D };
            return header.Concat(mask).Concat(Encoding.UTF8.GetBytes(text).Select((b, i) => (byte)(b ^ mask[i % 4]))).ToArray();
        }

        [Fact]
        public void MaskedFramesDecodeToTheirText()
        {
            // 0x81 is FIN plus the text opcode, and 0x85 is the mask bit plus the length 5.
            Assert.Equal("Hello", frmServerMain.GetDecodedData(Masked(new byte[] { 0x81, 0x85 }, "Hello")));

            string medium = new string('m', 40000);
            // 0xFE is the mask bit plus 126, so the next two bytes, 0x9C40, give the length 40000.
            Assert.Equal(medium, frmServerMain.GetDecodedData(Masked(new byte[] { 0x81, 0xFE, 0x9C, 0x40 }, medium)));

            string large = new string('l', 70000);
            // 0xFF is the mask bit plus 127; eight length bytes follow, here ending in 0x011170,
            // which is 70000.
            Assert.Equal(large, frmServerMain.GetDecodedData(Masked(new byte[] { 0x81, 0xFF, 0, 0, 0, 0, 0, 0x01, 0x11, 0x70 }, large)));
        }

        [Fact]
        public void TextBecomesAFrameWithTheRightHeaderAndLength()
        {
            byte[] small = frmServerMain.GetFrameFromString("Hello");
            Assert.Equal(new byte[] { 0x81, 5 }.Concat(Encoding.ASCII.GetBytes("Hello")), small);

            byte[] medium = frmServerMain.GetFrameFromString(new string('m', 40000));
            Assert.Equal(new byte[] { 0x81, 126, 0x9C, 0x40 }, medium.Take(4));
            Assert.Equal(4 + 40000, medium.Length);

            byte[] large = frmServerMain.GetFrameFromString(new string('l', 70000), frmServerMain.EOpcodeType.Binary);
            // The Binary opcode gives 0x82. Because 70000 exceeds 65535, the 64-bit length form is
            // used, with no mask bit as server frames carry none.
            Assert.Equal(new byte[] { 0x82, 127, 0, 0, 0, 0, 0, 0x01, 0x11, 0x70 }, large.Take(10));
            Assert.Equal(10 + 70000, large.Length);
        }
    }
}
