// Stand-in for VGCACrypto, the licensed PDF signing library that the server's form calls; it is not
// public. Its licence stays in force: SetKey takes the key as given and accepts none, and Sign refuses.
using System;
using System.Drawing;
using System.Security.Cryptography.X509Certificates;
using iTextSharp.text.pdf;

namespace VGCACrypto
{
    public static class Authorization
    {
        public static void SetKey(string key)
        {
        }
    }
}

namespace VGCACrypto.PDF
{
    public class PdfSigner
    {
        public PdfSigner(string sourceFile, string destinationFile, X509Certificate2 certificate)
        {
        }

        public string Location { get; set; }
        public PdfSignatureAppearance.RenderingMode SignatureAppearance { get; set; }
        public Image SignatureImage { get; set; }
        public string TsaUrl { get; set; }

        public void Sign(int page, int x, int y, int width, int height, int rotation)
        {
            throw new UnauthorizedAccessException("The signing library's licence key is not accepted.");
        }
    }
}
