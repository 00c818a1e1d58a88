/*
 * Carries one signing request and its outcome as plain auto-properties with no logic of their own:
 * the input file and extension, image sizes, certificate and TSA settings, and result fields such
 * as Result, Description and the signed output paths and encodings. Strings that are never set
 * stay null and ints stay 0. Serializers that use property names keep listPagePointFounds in its
 * lowercase form.
 */
using System;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace ClientAppCertificate
{
    [Serializable]
    public class SignObject
    {
        public string StatusSend { get; set; }
        public string Filename { get; set; }
        public string Extension { get; set; }
        public string FileSignEncode { get; set; }
        public string ImageSignatureEncode { get; set; }
        public int ImageSignWidth { get; set; }
        public int ImageSignHeight { get; set; }
        public string TsaUrl { get; set; }
        public string TextToFind { get; set; }
        public string CertificateObjectEncode { get; set; }
        public string Result { get; set; }
        public string Description { get; set; }
        public string FileSignedEncode { get; set; }
        public string FileSignedPath { get; set; }
        public string Location { get; set; }
        public string SerialNumber { get; set; }
        public string VGCACryptoKey { get; set; }
        public int ImageSealWidth { get; set; }
        public int ImageSealHeight { get; set; }
        public string No { get; set; }
        public string Symbol { get; set; }
        public string SignDate { get; set; }
        public int CountFileFlashed { get; set; }
        public int ImageSubPercentSignWidth { get; set; }
        public int ImageSubPercentSignHeight { get; set; }
        public string FileSignedLDPath { get; set; }
        public string FileSignedLDEncode { get; set; }
        public string listPagePointFounds { get; set; }
    }
}
