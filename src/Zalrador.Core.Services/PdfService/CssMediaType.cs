/*
 * Chooses which CSS media rules, screen or print, apply when IPdfService renders a page.
 */
namespace Zalrador.Core.Services.PdfService
{
    public enum CssMediaType
    {
        Screen = 0,
        Print = 1,
    }
}
