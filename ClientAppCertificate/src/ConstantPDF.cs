/*
 * Holds public static strings, namely bracketed tokens and a Base64 field; because they are static
 * and not readonly, any assignment changes them for the whole process.
 */
namespace ClientAppCertificate
{
    public class ConstantPDF
    {
        public static string TextToFind = "[]";
        public static string XMLSerial = "YOUR_LICENSE_BASE64";
        public static string TextSo = "[so]";
        public static string TextKyHieu = "[kyhieu]";
        public static string TextNgay = "[ng]";
        public static string TextThang = "[th]";
        public static string TextNam = "[nam]";
        public static string TextNgayThangNam = "[ngaythangnam]";

        public ConstantPDF()
        {

        }

    }


}
