using Aspose.Pdf;
using Aspose.Pdf.Text;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using Color = System.Drawing.Color;
using ClientAppCertificate;

namespace ServerAppCertificate
{
    /// <summary>
    /// The instance methods keep no state between calls. Each one loads the license, opens its own
    /// Document from a path, edits it and saves, so the methods can be called in any order on one
    /// instance. The only link between calls is the ListPagePointFounds that one method returns and
    /// another method takes.
    /// </summary>
    public class PDFTools
    {
        /// <summary>
        /// Mã hóa chuỗi sang UTF8 rồi trả ra MemoryStream
        /// </summary>
        public static MemoryStream Base64StringEncodeToStream(string originalString)
        {
            // The bytes are the UTF-8 encoding of the input exactly as given, and no Base64 step
            // happens here. For example, "AB" becomes the two bytes 0x41 0x42, and a character
            // outside ASCII becomes two to four bytes. A null input makes GetBytes throw
            // ArgumentNullException.
            var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(originalString);
            // The stream wraps the byte array at position 0, so a reader gets the whole content
            // from the start without rewinding.
            var stream = new MemoryStream(plainTextBytes);
            return stream;
        }
        /// <summary>
        /// Lấy Chuỗi Base64 trả ra MemoryStream
        /// </summary>
        public static MemoryStream Base64StringDecodeToStream(string encodedString)
        {
            // The input must be valid Base64, or FormatException is thrown. Each four characters
            // decode to three bytes, minus one byte per trailing "=". For example, eight
            // characters ending in one "=" give five bytes.
            var encodedBytes = Convert.FromBase64String(encodedString);
            // The stream starts at position 0, which lets License.SetLicense read the decoded data
            // from its first byte.
            var stream = new MemoryStream(encodedBytes);
            return stream;
        }
        /// <summary>
        /// Dò trên nền PDF tìm ký tự 
        /// </summary>
        public ListPagePointFounds GetListPagePointFounds(string sourceFile, string textToFind)
        {
            // The result and its list are created before the try block, so the caller gets a
            // non-null object with an empty list even when opening the file fails.
            ListPagePointFounds result = new ListPagePointFounds();
            result.PagePointFounds = new List<PagePointFound>();
            try
            {
                // The license is loaded again on every call, before the document is opened. Every
                // document method here repeats these three lines.
                Aspose.Pdf.License license = new Aspose.Pdf.License();
                var stream2 = Base64StringDecodeToStream(ConstantPDF.XMLSerial);
                license.SetLicense(stream2);
                // The document is opened straight from the path. A missing or unreadable file
                // throws here, and the catch below turns the error into the Result text.
                Document doc = new Document(sourceFile);
                int intCountPage = doc.Pages.Count;
                // Aspose page indexes are 1-based, so the loop runs from 1 to Count inclusive. A
                // document with no pages skips the loop and returns "OK" with an empty list.
                for (int i = 1; i <= intCountPage; i++)
                {
                    // Each page gets a fresh entry, which is added to the result only if at least
                    // one match was found on that page.
                    PagePointFound PagePointFounds = new PagePointFound();
                    PagePointFounds.Points = new List<Point>();
                    PagePointFounds.Page = i;
                    // Create Textabsorber object to find all instances of the input search phrase
                    TextFragmentAbsorber TFA = new TextFragmentAbsorber(textToFind);
                    // Accept the absorber for the current page
                    doc.Pages[i].Accept(TFA);
                    // Get the extracted text fragments into collection
                    TextFragmentCollection colls = TFA.TextFragments;
                    // Every matching fragment on the page adds one point, taken from its XIndent
                    // and YIndent. For example, three hits on page 2 give one entry with Page 2
                    // and three points. TextToFind, Size and FontName are left unset, so
                    // InsertAllTextFromPDF would send these points to its default case and draw
                    // nothing.
                    foreach (TextFragment abs in colls)
                    {
                        Point newPoint = new Point();
                        newPoint.X = abs.Position.XIndent;
                        newPoint.Y = abs.Position.YIndent;
                        PagePointFounds.Points.Add(newPoint);
                    }
                    // Pages with no match are left out, so a list index does not equal a page
                    // number. Callers must read the Page field.
                    if (PagePointFounds.Points.Count > 0)
                    {
                        result.PagePointFounds.Add(PagePointFounds);
                    }
                }
                // "OK" is the success marker that callers compare against. Any other value is an
                // exception message.
                result.Result = "OK";
            }
            catch (Exception ex)
            {
                // Errors are not rethrown. The partly filled list is returned together with the
                // message, so callers must check Result before they trust the points.
                result.Result = ex.Message;
            }
            return result;
        }
        /// <summary>
        /// Xóa Text đã tìm được trên PDF
        /// </summary>
        public string DeleteTextFromListPagePointFounds(string sourceFile, string descFile, ListPagePointFounds ListPagePointFounds, string textToDelete)
        {
            // This overload writes the edited document to descFile and returns "OK", or returns
            // the exception message with no file saved.
            try
            {
                Aspose.Pdf.License license = new Aspose.Pdf.License();
                var stream2 = Base64StringDecodeToStream(ConstantPDF.XMLSerial);
                license.SetLicense(stream2);
                // Only the Page numbers from the list are used here. The stored coordinates are
                // ignored, and textToDelete is searched for again on each listed page.
                Document doc = new Document(sourceFile);
                // Create Textabsorber object to find all instances of the input search phrase
                TextFragmentAbsorber TFA = new TextFragmentAbsorber(textToDelete);
                // One absorber, created before the loop, is accepted on each listed page in list
                // order. A page number outside 1 to Count, or a null list, throws. The catch
                // returns the message, and the save below never runs.
                foreach (var pagePointFounds in ListPagePointFounds.PagePointFounds)
                {
                    // Accept the absorber for the found page
                    doc.Pages[pagePointFounds.Page].Accept(TFA);
                    // Get the extracted text fragments into collection
                    TextFragmentCollection colls = TFA.TextFragments;
                    foreach (TextFragment abs in colls)
                    {
                        // The fragment keeps its place but its text becomes empty, and both colors
                        // are set to transparent. Color here is System.Drawing.Color through the
                        // using alias, converted to an Aspose color by FromRgb.
                        abs.Text = "";
                        abs.TextState.ForegroundColor = Aspose.Pdf.Color.FromRgb(Color.Transparent);
                        abs.TextState.BackgroundColor = Aspose.Pdf.Color.FromRgb(Color.Transparent);
                    }
                }
                // The save happens only after every listed page has been processed, so an earlier
                // error leaves descFile unwritten.
                doc.Save(descFile);
                return "OK";
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }
        /// <summary>
        /// Xóa Text đã tìm được trên PDF
        /// </summary>
        public byte[] DeleteTextFromListPagePointFounds(string sourceFile, ListPagePointFounds ListPagePointFounds, string textToDelete)
        {
            // This overload does the same deletion but returns the saved PDF as bytes. Callers
            // must check for null, because no message is returned on failure.
            try
            {
                Aspose.Pdf.License license = new Aspose.Pdf.License();
                var stream2 = Base64StringDecodeToStream(ConstantPDF.XMLSerial);
                license.SetLicense(stream2);
                Document doc = new Document(sourceFile);
                // Create Textabsorber object to find all instances of the input search phrase
                TextFragmentAbsorber TFA = new TextFragmentAbsorber(textToDelete);
                foreach (var pagePointFounds in ListPagePointFounds.PagePointFounds)
                {
                    // Accept the absorber for the found page
                    doc.Pages[pagePointFounds.Page].Accept(TFA);
                    // Get the extracted text fragments into collection
                    TextFragmentCollection colls = TFA.TextFragments;
                    foreach (TextFragment abs in colls)
                    {
                        abs.Text = "";
                        abs.TextState.ForegroundColor = Aspose.Pdf.Color.FromRgb(Color.Transparent);
                        abs.TextState.BackgroundColor = Aspose.Pdf.Color.FromRgb(Color.Transparent);
                    }
                }
                // The document is saved into memory, not to a path, so nothing is written to disk.
                var result = new MemoryStream();
                doc.Save(result);
                // ToArray copies the whole buffer no matter where the stream position is after the
                // save.
                return result.ToArray();
            }
            catch (Exception)
            {
                // The exception detail is dropped. Null is the only signal that something failed.
                return null;
            }
        }
        //------------------------------------------------------------------------------------------------
        //<<<<<<<<<<<<<<<<<<<<<<<< Start Chon Cac Nut Can Xoa Chuc Nang Xoa
        /// <summary>
        /// Tìm và xóa Text trong PDF
        /// </summary>
        public ListPagePointFounds FindAndDeleteTextFromPDF(string sourceFile, string descFile, string textToFind)
        {
            // This follows GetListPagePointFounds page by page, but it also blanks each match and
            // saves the changed document to descFile.
            ListPagePointFounds result = new ListPagePointFounds();
            result.PagePointFounds = new List<PagePointFound>();
            try
            {
                Aspose.Pdf.License license = new Aspose.Pdf.License();
                var stream2 = Base64StringDecodeToStream(ConstantPDF.XMLSerial);
                license.SetLicense(stream2);
                Document doc = new Document(sourceFile);
                int intCountPage = doc.Pages.Count;
                for (int i = 1; i <= intCountPage; i++)
                {
                    PagePointFound PagePointFounds = new PagePointFound();
                    PagePointFounds.Page = i;
                    // Create Textabsorber object to find all instances of the input search phrase
                    TextFragmentAbsorber TFA = new TextFragmentAbsorber(textToFind);
                    // Accept the absorber for the current page
                    doc.Pages[i].Accept(TFA);
                    // Get the extracted text fragments into collection
                    TextFragmentCollection colls = TFA.TextFragments;
                    // The coordinates of each fragment are read before its text and colors are
                    // changed. After that the match is emptied and made transparent.
                    foreach (TextFragment abs in colls)
                    {
                        //tạo một điểm lưu lại cặp tọa độ để khi xóa trên PDF sẽ xóa thế vào vị trí cụ thể
                        Point newPoint = new Point();
                        newPoint.X = abs.Position.XIndent;
                        newPoint.Y = abs.Position.YIndent;
                        PagePointFounds.Points.Add(newPoint);
                        abs.Text = "";
                        abs.TextState.ForegroundColor = Aspose.Pdf.Color.FromRgb(Color.Transparent);
                        abs.TextState.BackgroundColor = Aspose.Pdf.Color.FromRgb(Color.Transparent);
                    }
                    if (PagePointFounds.Points.Count > 0)
                    {
                        result.PagePointFounds.Add(PagePointFounds);
                    }
                }
                // The blanked document is written only after all pages are done. The returned
                // points describe where the removed text used to be.
                doc.Save(descFile);
                result.Result = "OK";
            }
            catch (Exception ex)
            {
                result.Result = ex.Message;
            }
            return result;
        }
        /// <summary>
        /// Tìm và thế Text trong PDF
        /// </summary>
        public string FindAndInsertTextFromPDF(string sourceFile, string descFile, string textToFind, string textToReplace)
        {
            // Every match on every page gets textToReplace in place, drawn in blue. Unlike the
            // methods above, no positions are returned, only "OK" or the error message.
            try
            {
                Aspose.Pdf.License license = new Aspose.Pdf.License();
                var stream2 = Base64StringDecodeToStream(ConstantPDF.XMLSerial);
                license.SetLicense(stream2);
                Document doc = new Document(sourceFile);
                int intCountPage = doc.Pages.Count;
                for (int i = 1; i <= intCountPage; i++)
                {
                    // Create Textabsorber object to find all instances of the input search phrase
                    TextFragmentAbsorber TFA = new TextFragmentAbsorber(textToFind);
                    // Accept the absorber for the current page
                    doc.Pages[i].Accept(TFA);
                    // Get the extracted text fragments into collection
                    TextFragmentCollection colls = TFA.TextFragments;
                    foreach (TextFragment abs in colls)
                    {
                        //tạo một điểm lưu lại cặp tọa độ để khi xóa trên PDF sẽ xóa thế vào vị trí cụ thể
                        Point newPoint = new Point();
                        newPoint.X = abs.Position.XIndent;
                        newPoint.Y = abs.Position.YIndent;
                        // The fragment keeps its own position and style and changes only its text.
                        // A replacement longer than the match may take more horizontal room than
                        // the original.
                        abs.Text = textToReplace;
                        // Blue foreground is the color used throughout this class for values that
                        // were written in.
                        abs.TextState.ForegroundColor = Aspose.Pdf.Color.FromRgb(Color.Blue);
                        abs.TextState.BackgroundColor = Aspose.Pdf.Color.FromRgb(Color.Transparent);
                    }
                }
                // The save comes last, so any error during the page loop leaves descFile
                // unwritten.
                doc.Save(descFile);
                return "OK";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
        //------------------------------------------------------------------------------------------------
        //>>>>>>>>>>>>>>>>>>>>>>>> End Chon Cac Nut Can Xoa Chuc Nang Xoa
        //------------------------------------------------------------------------------------------------
        //<<<<<<<<<<<<<<<<<<<<<<<< Start Chon Cac Nut Can Xoa Chuc Nang Ky
        /* SO, KyHieu, Ngay, Thang, Nam, NgayThangNam */
        /// <summary>
        /// Tìm và xóa 6 loại chuổi ký tự, để đưa vào tìm thế các giá trị mới và thêm 1 ký tự hoặc field hay  để thế vào nơi đó phần cần ký
        /// </summary>
        public ListPagePointFounds FindAndDeleteAllTextFromPDF(string sourceFile, string descFile, string textToFind)
        {
            // This is the first step of the two-step pair with InsertAllTextFromPDF. It blanks six
            // fixed tags and a caller-given marker on every page, and records the position, tag,
            // font size and font name of each one so the second step can draw values with matching
            // style.
            ListPagePointFounds result = new ListPagePointFounds();
            result.PagePointFounds = new List<PagePointFound>();
            try
            {
                Aspose.Pdf.License license = new Aspose.Pdf.License();
                var stream2 = Base64StringDecodeToStream(ConstantPDF.XMLSerial);
                license.SetLicense(stream2);
                Document doc = new Document(sourceFile);
                int intCountPage = doc.Pages.Count;
                // On each page the searches run in a fixed order: So, KyHieu, Ngay, Thang, Nam,
                // NgayThangNam, then the marker. Each absorber sees the page after the earlier
                // passes have rewritten their fragments, so text blanked by one tag is not matched
                // again by a later one, and the order matters when tags overlap.
                for (int i = 1; i <= intCountPage; i++)
                {
                    // One list holds every kind of point for the page. The TextToFind value on
                    // each point is the only thing that tells the kinds apart.
                    PagePointFound PagePointFounds = new PagePointFound();
                    PagePointFounds.Points = new List<Point>();
                    PagePointFounds.Page = i;
                    // Create Textabsorber object to find all instances of the input search phrase
                    TextFragmentAbsorber TFA = new TextFragmentAbsorber(ConstantPDF.TextSo);
                    // Accept the absorber for the current page
                    doc.Pages[i].Accept(TFA);
                    // Get the extracted text fragments into collection
                    TextFragmentCollection colls = TFA.TextFragments;
                    // Each So match records where it was and how it was styled, and is then
                    // replaced by blank, transparent text.
                    foreach (TextFragment abs in colls)
                    {
                        //tạo một điểm lưu lại cặp tọa độ để khi xóa trên PDF sẽ xóa thế vào vị trí cụ thể
                        Point newPoint = new Point();
                        newPoint.X = abs.Position.XIndent;
                        newPoint.Y = abs.Position.YIndent;
                        // The stored tag is the ConstantPDF.TextSo value itself.
                        // InsertAllTextFromPDF compares tags with the literal "[so]", so the point
                        // is redrawn only if the two are equal. The same holds for every tag
                        // below.
                        newPoint.TextToFind = ConstantPDF.TextSo;
                        //Dùng để ghi lại kích cỡ phông chữ
                        newPoint.Size = abs.TextState.FontSize;
                        newPoint.FontName = abs.TextState.Font.FontName;
                        PagePointFounds.Points.Add(newPoint);
                        // The match becomes four transparent spaces instead of an empty string, so
                        // a run of characters is left in its place.
                        abs.Text = "    ";
                        abs.TextState.ForegroundColor = Aspose.Pdf.Color.FromRgb(Color.Transparent);
                        abs.TextState.BackgroundColor = Aspose.Pdf.Color.FromRgb(Color.Transparent);
                    }
                    // Create Textabsorber object to find all instances of the input search phrase
                    TFA = new TextFragmentAbsorber(ConstantPDF.TextKyHieu);
                    // Accept the absorber for the current page
                    doc.Pages[i].Accept(TFA);
                    // Get the extracted text fragments into collection
                    colls = TFA.TextFragments;
                    // This pass repeats the steps for KyHieu, with its own tag and padding.
                    foreach (TextFragment abs in colls)
                    {
                        //tạo một điểm lưu lại cặp tọa độ để khi xóa trên PDF sẽ xóa thế vào vị trí cụ thể
                        Point newPoint = new Point();
                        newPoint.X = abs.Position.XIndent;
                        newPoint.Y = abs.Position.YIndent;
                        newPoint.TextToFind = ConstantPDF.TextKyHieu;
                        //Dùng để ghi lại kích cỡ phông chữ
                        newPoint.Size = abs.TextState.FontSize;
                        newPoint.FontName = abs.TextState.Font.FontName;
                        PagePointFounds.Points.Add(newPoint);
                        // KyHieu matches are padded with eight spaces.
                        abs.Text = "        ";
                        abs.TextState.ForegroundColor = Aspose.Pdf.Color.FromRgb(Color.Transparent);
                        abs.TextState.BackgroundColor = Aspose.Pdf.Color.FromRgb(Color.Transparent);
                    }
                    //Ngày
                    TFA = new TextFragmentAbsorber(ConstantPDF.TextNgay);
                    // This pass does the same for the Ngay tag and records it as TextNgay.
                    doc.Pages[i].Accept(TFA);
                    colls = TFA.TextFragments;
                    foreach (TextFragment abs in colls)
                    {
                        Point newPoint = new Point();
                        newPoint.X = abs.Position.XIndent;
                        newPoint.Y = abs.Position.YIndent;
                        newPoint.TextToFind = ConstantPDF.TextNgay;
                        newPoint.Size = abs.TextState.FontSize;
                        newPoint.FontName = abs.TextState.Font.FontName;
                        PagePointFounds.Points.Add(newPoint);
                        // Ngay matches are padded with four spaces.
                        abs.Text = "    ";
                        abs.TextState.ForegroundColor = Aspose.Pdf.Color.FromRgb(Color.Transparent);
                        abs.TextState.BackgroundColor = Aspose.Pdf.Color.FromRgb(Color.Transparent);
                    }
                    //Tháng
                    TFA = new TextFragmentAbsorber(ConstantPDF.TextThang);
                    // This pass handles the Thang tag in the same way.
                    doc.Pages[i].Accept(TFA);
                    colls = TFA.TextFragments;
                    foreach (TextFragment abs in colls)
                    {
                        Point newPoint = new Point();
                        newPoint.X = abs.Position.XIndent;
                        newPoint.Y = abs.Position.YIndent;
                        newPoint.TextToFind = ConstantPDF.TextThang;
                        newPoint.Size = abs.TextState.FontSize;
                        newPoint.FontName = abs.TextState.Font.FontName;
                        PagePointFounds.Points.Add(newPoint);
                        // Thang matches are padded with four spaces.
                        abs.Text = "    ";
                        abs.TextState.ForegroundColor = Aspose.Pdf.Color.FromRgb(Color.Transparent);
                        abs.TextState.BackgroundColor = Aspose.Pdf.Color.FromRgb(Color.Transparent);
                    }
                    //Năm
                    TFA = new TextFragmentAbsorber(ConstantPDF.TextNam);
                    // This pass handles the Nam tag.
                    doc.Pages[i].Accept(TFA);
                    colls = TFA.TextFragments;
                    foreach (TextFragment abs in colls)
                    {
                        Point newPoint = new Point();
                        newPoint.X = abs.Position.XIndent;
                        newPoint.Y = abs.Position.YIndent;
                        newPoint.TextToFind = ConstantPDF.TextNam;
                        newPoint.Size = abs.TextState.FontSize;
                        newPoint.FontName = abs.TextState.Font.FontName;
                        PagePointFounds.Points.Add(newPoint);
                        // Nam matches are padded with five spaces.
                        abs.Text = "     ";
                        abs.TextState.ForegroundColor = Aspose.Pdf.Color.FromRgb(Color.Transparent);
                        abs.TextState.BackgroundColor = Aspose.Pdf.Color.FromRgb(Color.Transparent);
                    }
                    //Ngay Thang Nam
                    TFA = new TextFragmentAbsorber(ConstantPDF.TextNgayThangNam);
                    // This pass handles the combined NgayThangNam tag. It runs after the three
                    // separate date passes.
                    doc.Pages[i].Accept(TFA);
                    colls = TFA.TextFragments;
                    foreach (TextFragment abs in colls)
                    {
                        Point newPoint = new Point();
                        newPoint.X = abs.Position.XIndent;
                        newPoint.Y = abs.Position.YIndent;
                        newPoint.TextToFind = ConstantPDF.TextNgayThangNam;
                        newPoint.Size = abs.TextState.FontSize;
                        newPoint.FontName = abs.TextState.Font.FontName;
                        PagePointFounds.Points.Add(newPoint);
                        // NgayThangNam matches are padded with fifteen spaces.
                        abs.Text = "               ";
                        abs.TextState.ForegroundColor = Aspose.Pdf.Color.FromRgb(Color.Transparent);
                        abs.TextState.BackgroundColor = Aspose.Pdf.Color.FromRgb(Color.Transparent);
                    }
                    // Dò tìm dòng nào đánh dấu là điểm ký
                    TFA = new TextFragmentAbsorber(textToFind);
                    // The marker pass runs last and records the caller's textToFind as the tag.
                    // Unless textToFind equals one of the six literals in InsertAllTextFromPDF's
                    // switch, these points reach its default case and are returned only for the
                    // caller's own use.
                    doc.Pages[i].Accept(TFA);
                    colls = TFA.TextFragments;
                    foreach (TextFragment abs in colls)
                    {
                        Point newPoint = new Point();
                        newPoint.X = abs.Position.XIndent;
                        newPoint.Y = abs.Position.YIndent;
                        newPoint.TextToFind = textToFind;
                        newPoint.Size = abs.TextState.FontSize;
                        newPoint.FontName = abs.TextState.Font.FontName;
                        PagePointFounds.Points.Add(newPoint);
                        // The marker is padded with two spaces.
                        abs.Text = "  ";
                        abs.TextState.ForegroundColor = Aspose.Pdf.Color.FromRgb(Color.Transparent);
                        abs.TextState.BackgroundColor = Aspose.Pdf.Color.FromRgb(Color.Transparent);
                    }
                    //Thêm vào result
                    if (PagePointFounds.Points.Count > 0)
                    {
                        // A page is listed if any of the seven passes found something on it. Its
                        // points keep the order of the passes.
                        result.PagePointFounds.Add(PagePointFounds);
                    }
                }
                // The saved descFile has all tags blanked. The returned list is the input that
                // InsertAllTextFromPDF expects for a document with this same layout.
                doc.Save(descFile);
                result.Result = "OK";
            }
            catch (Exception ex)
            {
                result.Result = ex.Message;
            }
            return result;
        }
        /// <summary>
        /// Tìm và thế value ký tự trong PDF
        /// </summary>
        public ListPagePointFounds FindAndReplaceAllTextFromPDF(string sourceFile, string descFile, string So, string KyHieu,
            string Ngay, string Thang, string Nam, string NgayThangNam, string textToFind)
        {
            // This is a one-step alternative to the pair above. The six tags are replaced in place
            // by the given values in blue, and only the marker positions are recorded and
            // returned.
            ListPagePointFounds result = new ListPagePointFounds();
            result.PagePointFounds = new List<PagePointFound>();
            try
            {
                Aspose.Pdf.License license = new Aspose.Pdf.License();
                var stream2 = Base64StringDecodeToStream(ConstantPDF.XMLSerial);
                license.SetLicense(stream2);
                Document doc = new Document(sourceFile);
                int intCountPage = doc.Pages.Count;
                for (int i = 1; i <= intCountPage; i++)
                {
                    PagePointFound PagePointFounds = new PagePointFound();
                    PagePointFounds.Points = new List<Point>();
                    PagePointFounds.Page = i;
                    // Create Textabsorber object to find all instances of the input search phrase
                    TextFragmentAbsorber TFA = new TextFragmentAbsorber(ConstantPDF.TextSo);
                    // Accept the absorber for the current page
                    doc.Pages[i].Accept(TFA);
                    // Get the extracted text fragments into collection
                    TextFragmentCollection colls = TFA.TextFragments;
                    foreach (TextFragment abs in colls)
                    {
                        //tạo một điểm lưu lại cặp tọa độ để khi xóa trên PDF sẽ xóa thế vào vị trí cụ thể
                        Point newPoint = new Point();
                        newPoint.X = abs.Position.XIndent;
                        newPoint.Y = abs.Position.YIndent;
                        // Each So match takes the So argument as its text in place, keeping the
                        // fragment's own position, font and size.
                        abs.Text = So;
                        abs.TextState.ForegroundColor = Aspose.Pdf.Color.FromRgb(Color.Blue);
                        abs.TextState.BackgroundColor = Aspose.Pdf.Color.FromRgb(Color.Transparent);
                    }
                    // Create Textabsorber object to find all instances of the input search phrase
                    TFA = new TextFragmentAbsorber(ConstantPDF.TextKyHieu);
                    // Accept the absorber for the current page
                    doc.Pages[i].Accept(TFA);
                    // Get the extracted text fragments into collection
                    colls = TFA.TextFragments;
                    foreach (TextFragment abs in colls)
                    {
                        //tạo một điểm lưu lại cặp tọa độ để khi xóa trên PDF sẽ xóa thế vào vị trí cụ thể
                        Point newPoint = new Point();
                        newPoint.X = abs.Position.XIndent;
                        newPoint.Y = abs.Position.YIndent;
                        // KyHieu matches take the KyHieu argument.
                        abs.Text = KyHieu;
                        abs.TextState.ForegroundColor = Aspose.Pdf.Color.FromRgb(Color.Blue);
                        abs.TextState.BackgroundColor = Aspose.Pdf.Color.FromRgb(Color.Transparent);
                    }
                    //Ngày
                    TFA = new TextFragmentAbsorber(ConstantPDF.TextNgay);
                    doc.Pages[i].Accept(TFA);
                    colls = TFA.TextFragments;
                    foreach (TextFragment abs in colls)
                    {
                        Point newPoint = new Point();
                        newPoint.X = abs.Position.XIndent;
                        newPoint.Y = abs.Position.YIndent;
                        // Ngay matches take the Ngay argument.
                        abs.Text = Ngay;
                        abs.TextState.ForegroundColor = Aspose.Pdf.Color.FromRgb(Color.Blue);
                        abs.TextState.BackgroundColor = Aspose.Pdf.Color.FromRgb(Color.Transparent);
                    }
                    //Tháng
                    TFA = new TextFragmentAbsorber(ConstantPDF.TextThang);
                    doc.Pages[i].Accept(TFA);
                    colls = TFA.TextFragments;
                    foreach (TextFragment abs in colls)
                    {
                        Point newPoint = new Point();
                        newPoint.X = abs.Position.XIndent;
                        newPoint.Y = abs.Position.YIndent;
                        // Thang matches take the Thang argument.
                        abs.Text = Thang;
                        abs.TextState.ForegroundColor = Aspose.Pdf.Color.FromRgb(Color.Blue);
                        abs.TextState.BackgroundColor = Aspose.Pdf.Color.FromRgb(Color.Transparent);
                    }
                    //Năm
                    TFA = new TextFragmentAbsorber(ConstantPDF.TextNam);
                    doc.Pages[i].Accept(TFA);
                    colls = TFA.TextFragments;
                    foreach (TextFragment abs in colls)
                    {
                        Point newPoint = new Point();
                        newPoint.X = abs.Position.XIndent;
                        newPoint.Y = abs.Position.YIndent;
                        // Nam matches take the Nam argument.
                        abs.Text = Nam;
                        abs.TextState.ForegroundColor = Aspose.Pdf.Color.FromRgb(Color.Blue);
                        abs.TextState.BackgroundColor = Aspose.Pdf.Color.FromRgb(Color.Transparent);
                    }
                    //Ngay Thang Nam
                    TFA = new TextFragmentAbsorber(ConstantPDF.TextNgayThangNam);
                    doc.Pages[i].Accept(TFA);
                    colls = TFA.TextFragments;
                    foreach (TextFragment abs in colls)
                    {
                        Point newPoint = new Point();
                        newPoint.X = abs.Position.XIndent;
                        newPoint.Y = abs.Position.YIndent;
                        // NgayThangNam matches take the NgayThangNam argument. This runs after the
                        // separate day, month and year replacements on the same page.
                        abs.Text = NgayThangNam;
                        abs.TextState.ForegroundColor = Aspose.Pdf.Color.FromRgb(Color.Blue);
                        abs.TextState.BackgroundColor = Aspose.Pdf.Color.FromRgb(Color.Transparent);
                    }
                    // Dò tìm dòng nào đánh dấu là điểm ký
                    TFA = new TextFragmentAbsorber(textToFind);
                    doc.Pages[i].Accept(TFA);
                    colls = TFA.TextFragments;
                    // Only marker matches are recorded here, with X, Y and the tag. Size and
                    // FontName stay unset, unlike in FindAndDeleteAllTextFromPDF.
                    foreach (TextFragment abs in colls)
                    {
                        Point newPoint = new Point();
                        newPoint.X = abs.Position.XIndent;
                        newPoint.Y = abs.Position.YIndent;
                        newPoint.TextToFind = textToFind;
                        PagePointFounds.Points.Add(newPoint);
                        // The marker is removed with an empty string here, while
                        // FindAndDeleteAllTextFromPDF leaves two spaces.
                        abs.Text = "";
                        abs.TextState.ForegroundColor = Aspose.Pdf.Color.FromRgb(Color.Transparent);
                        abs.TextState.BackgroundColor = Aspose.Pdf.Color.FromRgb(Color.Transparent);
                    }
                    //Thêm vào result
                    if (PagePointFounds.Points.Count > 0)
                    {
                        // A page where only tags were replaced and no marker was found is not
                        // listed, because only the marker pass adds points.
                        result.PagePointFounds.Add(PagePointFounds);
                    }
                }
                // The document with values written in is saved only after all pages finish.
                doc.Save(descFile);
                result.Result = "OK";
            }
            catch (Exception ex)
            {
                result.Result = ex.Message;
            }
            return result;
        }
        /// <summary>
        /// Insert All Text From PDF
        /// [so] => SO, kyhieu, ng, th, nam, ngaythangnam
        /// [kyhieu] => SO, kyhieu, ng, th, nam, ngaythangnam
        /// [ng] => SO, kyhieu, ng, th, nam, ngaythangnam
        /// [th] => SO, kyhieu, ng, th, nam, ngaythangnam
        /// [nam] => SO, kyhieu, ng, th, nam, ngaythangnam
        /// [ngaythangnam] => SO, kyhieu, ng, th, nam, ngaythangnam
        /// </summary>
        public string InsertAllTextFromPDF(string sourceFile, string descFile, ListPagePointFounds ListPagePointFounds, string So, string KyHieu,
             string Ngay, string Thang, string Nam, string NgayThangNam, string textToFind)
        {
            // This is the second step of the pair. For each page it looks up the recorded points
            // and draws the matching value at each point's position, size and font, in blue, as a
            // new fragment. It does not search the document. The coordinates only make sense for a
            // document with the same layout as the one the list was built from.
            try
            {
                Aspose.Pdf.License license = new Aspose.Pdf.License();
                var stream2 = Base64StringDecodeToStream(ConstantPDF.XMLSerial);
                license.SetLicense(stream2);

                // sourceFile is opened without any text search. Every position comes from
                // ListPagePointFounds.
                Document doc = new Document(sourceFile);
                int intCountPage = doc.Pages.Count;
                // The loop runs over this document's pages. List entries whose Page is greater
                // than Count are never reached.
                for (int intCountFind = 1; intCountFind <= intCountPage; intCountFind++)
                {
                    Page page = doc.Pages[intCountFind];
                    // Only the first entry for a page is used. For example, a list with pages 1
                    // and 3 against a two-page document draws on page 1, draws nothing on page 2,
                    // and ignores page 3. A second entry for the same page is also ignored.
                    PagePointFound PagePointFounds = ListPagePointFounds.PagePointFounds.Where(p => p.Page == intCountFind).FirstOrDefault();
                    if (PagePointFounds != null)
                    {
                        // Points are handled in their stored order, and each one can add at most
                        // one fragment.
                        foreach (var Point in PagePointFounds.Points)
                        {
                            // The comparison is an exact, case-sensitive string match. A null
                            // TextToFind, as produced by GetListPagePointFounds, falls to the
                            // default case.
                            switch (Point.TextToFind)
                            {
                                case "[so]":
                                    TextFragment so = new TextFragment(So);
                                    // The new fragment is placed at the recorded XIndent and
                                    // YIndent of the blanked tag.
                                    so.Position = new Position(Point.X, Point.Y);
                                    // Size and font are restored from the point. If FindFont
                                    // raises an error for the stored name, the outer catch returns
                                    // the message and nothing is saved.
                                    so.TextState.FontSize = Point.Size;
                                    so.TextState.Font = FontRepository.FindFont(Point.FontName);
                                    so.TextState.ForegroundColor = Aspose.Pdf.Color.FromRgb(Color.Blue);
                                    so.TextState.BackgroundColor = Aspose.Pdf.Color.FromRgb(Color.Transparent);
                                    // A new TextBuilder is made for each fragment. AppendText adds
                                    // the fragment to the page content.
                                    TextBuilder builder = new TextBuilder(page);
                                    builder.AppendText(so);
                                    break;
                                case "[kyhieu]":
                                    // The KyHieu value is drawn with the same steps as So.
                                    TextFragment kyhieu = new TextFragment(KyHieu);
                                    kyhieu.Position = new Position(Point.X, Point.Y);
                                    kyhieu.TextState.FontSize = Point.Size;
                                    kyhieu.TextState.Font = FontRepository.FindFont(Point.FontName);
                                    kyhieu.TextState.ForegroundColor = Aspose.Pdf.Color.FromRgb(Color.Blue);
                                    kyhieu.TextState.BackgroundColor = Aspose.Pdf.Color.FromRgb(Color.Transparent);
                                    builder = new TextBuilder(page);
                                    builder.AppendText(kyhieu);
                                    break;
                                case "[ng]":
                                    // The Ngay value is drawn at the recorded day position.
                                    TextFragment ng = new TextFragment(Ngay);
                                    ng.Position = new Position(Point.X, Point.Y);
                                    ng.TextState.FontSize = Point.Size;
                                    ng.TextState.Font = FontRepository.FindFont(Point.FontName);
                                    ng.TextState.ForegroundColor = Aspose.Pdf.Color.FromRgb(Color.Blue);
                                    ng.TextState.BackgroundColor = Aspose.Pdf.Color.FromRgb(Color.Transparent);
                                    builder = new TextBuilder(page);
                                    builder.AppendText(ng);
                                    break;
                                case "[th]":
                                    // The Thang value is drawn at the recorded month position.
                                    TextFragment th = new TextFragment(Thang);
                                    th.Position = new Position(Point.X, Point.Y);
                                    th.TextState.FontSize = Point.Size;
                                    th.TextState.Font = FontRepository.FindFont(Point.FontName);
                                    th.TextState.ForegroundColor = Aspose.Pdf.Color.FromRgb(Color.Blue);
                                    th.TextState.BackgroundColor = Aspose.Pdf.Color.FromRgb(Color.Transparent);
                                    builder = new TextBuilder(page);
                                    builder.AppendText(th);
                                    break;
                                case "[nam]":
                                    // The Nam value is drawn at the recorded year position.
                                    TextFragment nam = new TextFragment(Nam);
                                    nam.Position = new Position(Point.X, Point.Y);
                                    nam.TextState.FontSize = Point.Size;
                                    nam.TextState.Font = FontRepository.FindFont(Point.FontName);
                                    nam.TextState.ForegroundColor = Aspose.Pdf.Color.FromRgb(Color.Blue);
                                    nam.TextState.BackgroundColor = Aspose.Pdf.Color.FromRgb(Color.Transparent);
                                    builder = new TextBuilder(page);
                                    builder.AppendText(nam);
                                    break;
                                case "[ngaythangnam]":
                                    // The combined NgayThangNam value is drawn at its recorded
                                    // position.
                                    TextFragment ngaythangnam = new TextFragment(NgayThangNam);
                                    ngaythangnam.Position = new Position(Point.X, Point.Y);
                                    ngaythangnam.TextState.FontSize = Point.Size;
                                    ngaythangnam.TextState.Font = FontRepository.FindFont(Point.FontName);
                                    ngaythangnam.TextState.ForegroundColor = Aspose.Pdf.Color.FromRgb(Color.Blue);
                                    ngaythangnam.TextState.BackgroundColor = Aspose.Pdf.Color.FromRgb(Color.Transparent);
                                    builder = new TextBuilder(page);
                                    builder.AppendText(ngaythangnam);
                                    break;
                                // Points whose tag matches none of the six literals, including
                                // marker points and points without a tag, add nothing to the page.
                                default:
                                    break;
                            }
                        }
                    }
                }
                // The save happens once, after every page, so an error in any case leaves descFile
                // unwritten.
                doc.Save(descFile);
                return "OK";
            }
            catch (Exception ex)
            {
                // The exception message takes the place of "OK", and no partial output is saved.
                return ex.Message;
            }
        }
        //------------------------------------------------------------------------------------------------
        //>>>>>>>>>>>>>>>>>>>>>>>> End Chon Cac Nut Can Xoa Chuc Nang Ky
        //------------------------------------------------------------------------------------------------
        public int width = 120;
        public int height = 100;
    }
    /// <summary>
    /// Holds one recorded match. Inside this namespace, Point refers to this class and not to
    /// System.Drawing.Point, because the namespace's own types are found before types imported by
    /// using directives.
    /// </summary>
    public class Point
    {
        /// <summary>
        /// This is the search string that produced the point. InsertAllTextFromPDF chooses what to
        /// draw based on this value.
        /// </summary>
        public string TextToFind { get; set; }
        /// <summary>
        /// X and Y hold the fragment's XIndent and YIndent in page coordinates, and Position takes
        /// them back when text is drawn.
        /// </summary>
        public double X { get; set; }
        public double Y { get; set; }
        /// <summary>
        /// This is the font size of the matched fragment, copied from TextState.FontSize.
        /// </summary>
        public float Size { get; set; }
        /// <summary>
        /// This is the font name of the matched fragment, later passed to FontRepository.FindFont.
        /// </summary>
        public string FontName { get; set; }

        /// <summary>
        /// Every shown method uses this constructor and then sets X and Y through the properties,
        /// which keeps the full double precision.
        /// </summary>
        public Point()
        {

        }
        /// <summary>
        /// Integer coordinates convert to double exactly.
        /// </summary>
        public Point(int x, int y)
        {
            X = x;
            Y = y;
        }
        /// <summary>
        /// Convert.ToInt32 rounds to the nearest integer, and halves go to the even neighbor: 72.5
        /// becomes 72, 73.5 becomes 74, and 100.4 becomes 100. Values outside the int range throw
        /// OverflowException.
        /// </summary>
        public Point(double x, double y)
        {
            X = Convert.ToInt32(x);
            Y = Convert.ToInt32(y);
        }
    }
}
