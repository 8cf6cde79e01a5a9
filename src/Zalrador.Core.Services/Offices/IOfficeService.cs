/*
 * Declares office reads over sedeDto: a map-ready list, official and unofficial lists with or
 * without retailers, and details or extra info by id. It also declares city, location and targa
 * lists, the main office, and checks on opening time and store kind.
 */
using lanbevan.umbraco.ModelsStandard;
using System.Collections.Generic;

namespace Zalrador.Core.Services.Offices
{
    public interface IOfficeService
    {
        sediMapsDto GetOffices();

        List<sedeDto> GetOfficialOffices();

        /// <summary>
        /// OfficeType.Tutti, the default, has value 0 and names no single office type.
        /// </summary>
        List<sedeDto> GetUnOfficialOffices(OfficeType officeType = OfficeType.Tutti);

        List<sedeDto> GetOfficialOfficesWithoutRetailer();

        List<sedeDto> GetUnOfficialOfficesWithoutRetailer();

        sedeDto GetOfficeDetail(int id);

        bool IsCityValid(string city);

        bool IsDealerOpenNow();

        bool IsFordStore();

        List<string> GetAllCities();

        List<string> GetAllLocations();

        List<string> GetAllTarga();
        sedeDto GetSedePrincipale();

        OfficeInfos GetOfficeInfos(int id);
        /// <summary>
        /// Returns how many offices belong to the given OfficeType.
        /// </summary>
        int GetOfficeInfosCount(OfficeType officeType);
    }

    public enum OfficeType
    {
        Tutti = 0,
        Rivenditore = 1,
        Officina = 2,
        Carrozzeria = 3,
        Quicklane = 4
    }
}
