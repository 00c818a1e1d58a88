// Stand-in for the one value of iTextSharp 5 that the server's form names
// (PdfSignatureAppearance.RenderingMode.GRAPHIC); iTextSharp 5 is not served.
namespace iTextSharp.text.pdf
{
    public class PdfSignatureAppearance
    {
        public enum RenderingMode
        {
            GRAPHIC
        }
    }
}
