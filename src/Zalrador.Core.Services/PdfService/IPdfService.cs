/*
 * Declares conversion of an HTML string or a URL into PDF bytes. Instance properties set the base
 * URL, footer text, author, title, CSS media type, page orientation and page numbering.
 */
namespace Zalrador.Core.Services.PdfService
{
    public interface IPdfService
    {
        string BaseUrl { get; set; }
        string FooterText { get; set; }
        string Author { get; set; }
        string Title { get; set; }

        byte[] ConvertHtmlToPdfStream(string html);
        byte[] ConvertFromUrlToPdfStream(string url);
        CssMediaType MediaType { get; set; }
        PageOrientation PageOrientation { get; set; }
        bool DisplayPagination { get; set; }
    }
}
