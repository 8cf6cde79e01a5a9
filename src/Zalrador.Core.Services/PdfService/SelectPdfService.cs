/*
 * Renders PDF bytes from an HTML string or a URL using the SelectPdf HtmlToPdf converter. Public
 * properties control the footer text, document metadata, CSS media type, orientation and page
 * numbering, and can be set directly or through the full constructor. Each conversion first runs
 * Setup, which builds a fresh converter from the current property values, so property changes take
 * effect on the next conversion. Both conversion methods log a warning and return null instead of
 * throwing.
 */
using Microsoft.Extensions.Logging;
using SelectPdf;
using System;
using System.Drawing;

namespace Zalrador.Core.Services.PdfService
{
    public class SelectPdfService : IPdfService
    {
        private ILogger<IPdfService> _logger;
        private HtmlToPdf _converter;
        public string BaseUrl { get; set; }
        public string FooterText { get; set; }
        public string Author { get; set; }
        public string Title { get; set; }
        public CssMediaType MediaType { get; set; }
        public PageOrientation PageOrientation { get; set; }
        public bool DisplayPagination { get; set; }

        public SelectPdfService(ILogger<IPdfService> logger)
        {
            _logger = logger;
            FooterText = "";
            Author = "";
            BaseUrl = "";
            MediaType = CssMediaType.Print;
            Title = "document";
            PageOrientation = PageOrientation.Portrait;
            DisplayPagination = true;
            _converter = new HtmlToPdf();
        }

        /// <summary>
        /// Runs the logger-only constructor first to set defaults, then overwrites them. footerText
        /// is stored as passed, even when null, while author, baseUrl and title fall back to empty
        /// strings.
        /// </summary>
        public SelectPdfService(string footerText, string author, string baseUrl, string title, CssMediaType mediaType, PageOrientation pageOrientation, bool displayPagination, ILogger<IPdfService> logger) : this(logger)
        {
            FooterText = footerText;
            Author = author ?? "";
            BaseUrl = baseUrl ?? "";
            MediaType = mediaType;
            Title = title ?? "";
            PageOrientation = pageOrientation;
            DisplayPagination = displayPagination;
        }

        private void Setup()
        {
            // Replacing the converter on each call means the footer section added below is not
            // appended again to a converter that was used before.
            _converter = new HtmlToPdf();
            _converter.Options.DrawBackground = true;
            _converter.Options.EmbedFonts = true;
            _converter.Options.PdfPageSize = PdfPageSize.A4;
            // Only Portrait maps to portrait, and any other value gives landscape. Likewise, on
            // the next line only Screen gives screen media and every other value gives print.
            _converter.Options.PdfPageOrientation = PageOrientation == PageOrientation.Portrait ? PdfPageOrientation.Portrait : PdfPageOrientation.Landscape;
            _converter.Options.CssMediaType = MediaType == CssMediaType.Screen ? HtmlToPdfCssMediaType.Screen : HtmlToPdfCssMediaType.Print;
            _converter.Options.DisplayFooter = true;
            _converter.Options.ExternalLinksEnabled = true;
            _converter.Options.InternalLinksEnabled = true;
            _converter.Options.JavaScriptEnabled = true;
            _converter.Options.KeepImagesTogether = true;
            // Sets the minimum and maximum page load times. With RenderPageOnTimeout set, whatever
            // has loaded when the maximum elapses is rendered.
            _converter.Options.MinPageLoadTime = 5;
            _converter.Options.MaxPageLoadTime = 10;
            _converter.Options.RenderPageOnTimeout = true;
            _converter.Options.PageBreaksEnhancedAlgorithm = true;
            string footerText = FooterText;
            if (DisplayPagination)
            {
                // Example: FooterText "Report" with pagination gives "Report - {page_number} /
                // {total_pages}", and an empty FooterText gives only the counter. The converter
                // fills in the braced placeholders on each page.
                footerText = string.IsNullOrEmpty(FooterText) ? "{page_number} / {total_pages}" : FooterText + " - {page_number} / {total_pages}";
            }
            PdfTextSection text = new PdfTextSection(0, 10, footerText, new Font("Arial", 8))
            {
                HorizontalAlign = PdfTextHorizontalAlign.Center
            };
            _converter.Footer.Add(text);
        }

        public byte[] ConvertHtmlToPdfStream(string html)
        {
            try
            {
                Setup();
                // Relative links and resources in the HTML resolve against BaseUrl, which defaults
                // to an empty string.
                PdfDocument doc = _converter.ConvertHtmlString(html, BaseUrl);
                doc.DocumentInformation.Author = Author;
                // Metadata is set after conversion and before Save, so it is written into the
                // saved bytes.
                doc.DocumentInformation.CreationDate = DateTime.Now;
                doc.DocumentInformation.Title = Title;
                byte[] output = doc.Save();
                // Close runs only after the bytes have been copied into output.
                doc.Close();
                return output;
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Error on ConvertHtmlToPdfStream");
                // Callers must check for null, which signals a failure in setup, conversion,
                // saving or closing.
                return null;
            }
        }

        public byte[] ConvertFromUrlToPdfStream(string url)
        {
            try
            {
                Setup();
                PdfDocument doc = _converter.ConvertUrl(url);
                doc.DocumentInformation.Author = Author;
                doc.DocumentInformation.CreationDate = DateTime.Now;
                doc.DocumentInformation.Title = Title;
                byte[] output = doc.Save();
                doc.Close();
                return output;
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Error on ConvertFromUrlToPdfStream with url: " + url);
                return null;
            }
        }
    }
}
