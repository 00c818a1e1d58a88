/*
 * Pairs a Result string with a certificate, held both as a string property and as an
 * X509Certificate2 object.
 */
using System.Security.Cryptography.X509Certificates;

namespace ServerAppCertificate
{
    public class ResultObject
    {
        public string Result { get; set; }
        public string CertificateObjectEncode { get; set; }
        public X509Certificate2 Certificate { get; set; }
    }
}
