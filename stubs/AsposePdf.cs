// Stand-in for Aspose.PDF (namespaces Aspose.Pdf and Aspose.Pdf.Text), the paid PDF library that
// PDFTools calls; it is not served. Its licence stays in force: License.SetLicense accepts no
// licence. No PDF engine stands behind it: opening, searching, writing and saving a document throw.
using System;
using System.Collections.Generic;
using System.IO;

namespace Aspose.Pdf
{
    public class License
    {
        public void SetLicense(Stream licenseStream)
        {
            // Throws for every stream, whereas Aspose.PDF applies a valid licence.
            throw new InvalidOperationException("The PDF library's licence is not accepted.");
        }
    }

    public class Document
    {
        internal const string NoEngine = "This stand-in of the PDF library has no PDF engine.";

        public Document(string fileName)
        {
            throw new NotSupportedException(NoEngine);
        }

        public List<Page> Pages { get; } = new List<Page>();

        public void Save(string outputFileName)
        {
            throw new NotSupportedException(NoEngine);
        }

        public void Save(Stream outputStream)
        {
            throw new NotSupportedException(NoEngine);
        }
    }

    public class Page
    {
        public void Accept(Text.TextFragmentAbsorber visitor)
        {
            throw new NotSupportedException(Document.NoEngine);
        }
    }

    public class Color
    {
        public static Color FromRgb(System.Drawing.Color color)
        {
            // Ignores the colour passed in and returns a blank one, whereas Aspose.PDF uses its
            // RGB values.
            return new Color();
        }
    }
}

namespace Aspose.Pdf.Text
{
    public class TextFragmentAbsorber
    {
        /// <summary>
        /// Drops the phrase, which Aspose.PDF keeps as the text to search for.
        /// </summary>
        public TextFragmentAbsorber(string phrase)
        {
        }

        public TextFragmentCollection TextFragments { get; } = new TextFragmentCollection();
    }

    public class TextFragmentCollection : List<TextFragment>
    {
    }

    public class TextFragment
    {
        public TextFragment(string text)
        {
            Text = text;
        }

        public string Text { get; set; }
        public Position Position { get; set; }
        public TextState TextState { get; } = new TextState();
    }

    public class TextState
    {
        public float FontSize { get; set; }
        public Font Font { get; set; }
        public Color ForegroundColor { get; set; }
        public Color BackgroundColor { get; set; }
    }

    public class Position
    {
        public Position(double xIndent, double yIndent)
        {
            XIndent = xIndent;
            YIndent = yIndent;
        }

        public double XIndent { get; }
        public double YIndent { get; }
    }

    public class Font
    {
        public string FontName { get; set; }
    }

    public static class FontRepository
    {
        public static Font FindFont(string fontName)
        {
            throw new NotSupportedException(Document.NoEngine);
        }
    }

    public class TextBuilder
    {
        public TextBuilder(Page page)
        {
        }

        public void AppendText(TextFragment textFragment)
        {
            throw new NotSupportedException(Document.NoEngine);
        }
    }
}
