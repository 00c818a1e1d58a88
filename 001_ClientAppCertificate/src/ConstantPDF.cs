namespace ClientAppCertificate
{
    public class ConstantPDF
    {
        public static string TextToFind = "[]";
        public static string XMLSerial = "YOUR_LICENSE_BASE64";

        public ConstantPDF()
        {

        }

    }


}
