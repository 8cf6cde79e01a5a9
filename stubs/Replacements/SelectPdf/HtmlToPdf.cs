// Stand-in for the SelectPdf HTML-to-PDF converter (package Select.HtmlToPdf.NetCore, not served by any registry):
// exactly the members SelectPdfService calls. It writes a small valid PDF (Helvetica, A4) holding the page's text
// (for a URL, the text of the page it fetched), the footer sections on every page and the document information.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;

namespace SelectPdf
{
    public enum PdfPageSize
    {
        A4,
    }

    public enum PdfPageOrientation
    {
        Portrait,
        Landscape,
    }

    public enum HtmlToPdfCssMediaType
    {
        Screen,
        Print,
    }

    public enum PdfTextHorizontalAlign
    {
        Center,
    }

    /// <summary>
    /// Of these options the stub reads only PdfPageOrientation, DisplayFooter and MaxPageLoadTime.
    /// Page size, backgrounds, font embedding, JavaScript, links and MinPageLoadTime have no
    /// effect, while SelectPdf applies them when it renders.
    /// </summary>
    public class HtmlToPdfOptions
    {
        public bool DrawBackground { get; set; }
        public bool EmbedFonts { get; set; }
        public bool DisplayFooter { get; set; }
        public bool ExternalLinksEnabled { get; set; }
        public bool InternalLinksEnabled { get; set; }
        public bool JavaScriptEnabled { get; set; }
        public bool KeepImagesTogether { get; set; }
        public bool RenderPageOnTimeout { get; set; }
        public bool PageBreaksEnhancedAlgorithm { get; set; }
        public int MinPageLoadTime { get; set; }
        public int MaxPageLoadTime { get; set; }
        public PdfPageSize PdfPageSize { get; set; }
        public PdfPageOrientation PdfPageOrientation { get; set; }
        public HtmlToPdfCssMediaType CssMediaType { get; set; }
    }

    public class PdfTextSection
    {
        internal readonly float X;
        internal readonly float Y;
        internal readonly string Text;
        internal readonly float FontSize;

        public PdfTextSection(float x, float y, string text, Font font)
        {
            X = x;
            Y = y;
            Text = text ?? "";
            FontSize = font.Size;
        }

        /// <summary>
        /// HorizontalAlign is never read here. The stub always centers the text across the page,
        /// shifted by X, while SelectPdf aligns each section by this setting.
        /// </summary>
        public PdfTextHorizontalAlign HorizontalAlign { get; set; }
    }

    public class PdfDocumentInformation
    {
        public string Author { get; set; }
        public DateTime CreationDate { get; set; }
        public string Title { get; set; }
    }

    public class HtmlToPdf
    {
        public HtmlToPdfOptions Options { get; } = new HtmlToPdfOptions();

        public List<PdfTextSection> Footer { get; } = new List<PdfTextSection>();

        /// <summary>
        /// baseUrl is ignored and the markup is reduced to plain text lines. SelectPdf renders the
        /// page's layout, styles and images, resolving relative references against baseUrl.
        /// </summary>
        public PdfDocument ConvertHtmlString(string html, string baseUrl)
        {
            string text = Regex.Replace(html ?? "", "<(script|style|head)\\b.*?</\\1\\s*>", " ", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            text = Regex.Replace(text, "<(br|/p|/div|/h[1-6]|/li|/tr|/table)\\b[^>]*>", "\n", RegexOptions.IgnoreCase);
            text = WebUtility.HtmlDecode(Regex.Replace(text, "<[^>]*>", " "));
            var lines = text.Split('\n').Select(l => Regex.Replace(l, "\\s+", " ").Trim()).Where(l => l.Length > 0);
            return new PdfDocument(lines, Options.PdfPageOrientation == PdfPageOrientation.Landscape, Options.DisplayFooter ? Footer.ToList() : new List<PdfTextSection>());
        }

        public PdfDocument ConvertUrl(string url)
        {
            using (var client = new HttpClient())
            {
                if (Options.MaxPageLoadTime > 0)
                {
                    client.Timeout = TimeSpan.FromSeconds(Options.MaxPageLoadTime);
                }
                return ConvertHtmlString(client.GetStringAsync(url).Result, url);
            }
        }
    }

    public class PdfDocument
    {
        private const float MARGIN = 50, FONT_SIZE = 11, LEADING = 14, FOOTER_HEIGHT = 40;
        private readonly List<List<string>> _pages = new List<List<string>>();
        private readonly List<PdfTextSection> _footer;
        private readonly float _width, _height;

        internal PdfDocument(IEnumerable<string> lines, bool landscape, List<PdfTextSection> footer)
        {
            _width = landscape ? 842 : 595;
            _height = landscape ? 595 : 842;
            _footer = footer;
            int maxChars = (int)((_width - 2 * MARGIN) / (FONT_SIZE * 0.5f));
            int linesPerPage = (int)((_height - 2 * MARGIN - FOOTER_HEIGHT) / LEADING);
            var wrapped = new List<string>();
            foreach (var line in lines)
            {
                var current = "";
                foreach (var word in line.Split(' '))
                {
                    if (current.Length > 0 && current.Length + 1 + word.Length > maxChars)
                    {
                        wrapped.Add(current);
                        current = "";
                    }
                    current = current.Length == 0 ? word : current + " " + word;
                }
                wrapped.Add(current);
            }
            for (int i = 0; i == 0 || i < wrapped.Count; i += linesPerPage)
            {
                _pages.Add(wrapped.Skip(i).Take(linesPerPage).ToList());
            }
        }

        public PdfDocumentInformation DocumentInformation { get; } = new PdfDocumentInformation();

        public byte[] Save()
        {
            var objects = new List<string>
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [" + string.Join(" ", _pages.Select((p, i) => (5 + 2 * i) + " 0 R")) + "] /Count " + _pages.Count + " >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>",
                "<< /Title " + Literal(DocumentInformation.Title) + " /Author " + Literal(DocumentInformation.Author)
                    + " /CreationDate (D:" + DocumentInformation.CreationDate.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture) + ") /Producer (SelectPdf stand-in) >>",
            };
            for (int i = 0; i < _pages.Count; i++)
            {
                var content = new StringBuilder();
                float y = _height - MARGIN;
                foreach (var line in _pages[i])
                {
                    content.Append(Text(MARGIN, y -= LEADING, FONT_SIZE, line));
                }
                foreach (var section in _footer)
                {
                    string text = section.Text.Replace("{page_number}", (i + 1).ToString()).Replace("{total_pages}", _pages.Count.ToString());
                    float x = (_width - text.Length * section.FontSize * 0.5f) / 2 + section.X;
                    content.Append(Text(x, FOOTER_HEIGHT - section.Y, section.FontSize, text));
                }
                objects.Add("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 " + Number(_width) + " " + Number(_height) + "] /Resources << /Font << /F1 3 0 R >> >> /Contents " + (6 + 2 * i) + " 0 R >>");
                objects.Add("<< /Length " + Encoding.Latin1.GetByteCount(content.ToString()) + " >>\nstream\n" + content + "endstream");
            }

            using (var pdf = new MemoryStream())
            {
                var offsets = new List<long>();
                Write(pdf, "%PDF-1.4\n");
                for (int i = 0; i < objects.Count; i++)
                {
                    offsets.Add(pdf.Position);
                    Write(pdf, (i + 1) + " 0 obj\n" + objects[i] + "\nendobj\n");
                }
                long xref = pdf.Position;
                Write(pdf, "xref\n0 " + (objects.Count + 1) + "\n0000000000 65535 f \n" + string.Concat(offsets.Select(o => o.ToString("D10") + " 00000 n \n"))
                    + "trailer\n<< /Size " + (objects.Count + 1) + " /Root 1 0 R /Info 4 0 R >>\nstartxref\n" + xref + "\n%%EOF\n");
                return pdf.ToArray();
            }
        }

        public void Close()
        {
            _pages.Clear();
        }

        private static string Text(float x, float y, float size, string text)
        {
            return "BT /F1 " + Number(size) + " Tf " + Number(x) + " " + Number(y) + " Td " + Literal(text) + " Tj ET\n";
        }

        private static string Number(float value)
        {
            return value.ToString("0.##", CultureInfo.InvariantCulture);
        }

        private static string Literal(string text)
        {
            // Only the standard Helvetica font is used and nothing is embedded, so characters
            // beyond Latin-1, except the euro sign, print as '?'. SelectPdf draws them with the
            // page's own fonts.
            var chars = (text ?? "").Select(c => c == '€' ? '\u0080' : c > 255 ? '?' : c).ToArray();
            return "(" + new string(chars).Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)") + ")";
        }

        private static void Write(Stream stream, string text)
        {
            var bytes = Encoding.Latin1.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }
    }
}
