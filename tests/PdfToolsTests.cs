/*
 * Runs each public PDFTools method on Sample.pdf and expects every one to stop with the same
 * licence error text without writing the target file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ClientAppCertificate;
using ServerAppCertificate;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// PDFTools' public calls: each loads the PDF library's licence first, and that licence is not here.
    /// </summary>
    public class PdfToolsTests
    {
        [Fact]
        public void EveryCallEndsAtThePdfLibraryLicence()
        {
            // The expected text is the FormatException message that Convert.FromBase64String gives
            // for ConstantPDF.XMLSerial, so the test requires that value not to be valid Base64.
            string licence = Assert.Throws<FormatException>(() => Convert.FromBase64String(ConstantPDF.XMLSerial)).Message;
            string source = Path.GetFullPath("Sample.pdf");
            // A fresh GUID name means the file cannot exist beforehand, so the final File.Exists
            // check shows that no call created it.
            string target = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pdf");
            ListPagePointFounds points = new ListPagePointFounds { PagePointFounds = new List<PagePointFound> { new PagePointFound { Page = 1 } } };
            PDFTools tools = new PDFTools();

            Assert.Equal(licence, tools.GetListPagePointFounds(source, "[sig]").Result);
            Assert.Equal(licence, tools.DeleteTextFromListPagePointFounds(source, target, points, "[sig]"));
            // This overload, which takes no target path, returns null rather than the message.
            Assert.Null(tools.DeleteTextFromListPagePointFounds(source, points, "[sig]"));
            Assert.Equal(licence, tools.FindAndDeleteTextFromPDF(source, target, "[sig]").Result);
            Assert.Equal(licence, tools.FindAndInsertTextFromPDF(source, target, ConstantPDF.TextSo, "12"));
            Assert.Equal(licence, tools.FindAndDeleteAllTextFromPDF(source, target, "[sig]").Result);
            Assert.Equal(licence, tools.FindAndReplaceAllTextFromPDF(source, target, "12", "AB", "14", "12", "2026", "14/12/2026", "[sig]").Result);
            Assert.Equal(licence, tools.InsertAllTextFromPDF(source, target, points, "12", "AB", "14", "12", "2026", "14/12/2026", "[sig]"));
            Assert.False(File.Exists(target));
        }
    }
}
