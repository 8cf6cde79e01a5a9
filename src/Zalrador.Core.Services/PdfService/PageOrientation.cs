/*
 * Selects portrait or landscape pages for the PDF output of IPdfService.
 */
namespace Zalrador.Core.Services.PdfService
{
    public enum PageOrientation
    {
        Portrait = 0,
        Landscape = 1,
    }
}
