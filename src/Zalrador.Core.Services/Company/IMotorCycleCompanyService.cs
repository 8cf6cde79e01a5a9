/*
 * Declares company reads for motorcycles built on CompanyDto: cities, locations, an SEO address, a
 * city check and a form email. GetAllCities takes a flag, off by default, that limits its source
 * to settings.
 */
using dratatro.umbraco.ModelsStandard.Azienda;
using System.Collections.Generic;

namespace Zalrador.Core.Services.Company
{
    public interface IMotorCycleCompanyService
    {
        List<string> GetAllCities(bool fetchOnlyFromSettings = false);
        List<string> GetAllLocations();
        CompanyDto GetCompany();
        string GetSeoAddress();
        bool IsCityValid(string city);
        string GetEmailForm();
    }
}
