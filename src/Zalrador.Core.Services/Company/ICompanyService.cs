/*
 * Declares reads of the company's aziendaDto data: the company itself, city and location lists, an
 * SEO address, and a city check. It also reports whether trade-in is enabled, returning a provider
 * string through an out parameter.
 */
using lanbevan.umbraco.ModelsStandard;
using System.Collections.Generic;

namespace Zalrador.Core.Services.Company
{
    public interface ICompanyService
    {
        aziendaDto GetCompany();
        bool IsCityValid(string city);
        List<string> GetAllCities();
        List<string> GetAllLocations();
        string GetSeoAddress();
        bool HasTradeInEnabled(out string provider);
    }
}
