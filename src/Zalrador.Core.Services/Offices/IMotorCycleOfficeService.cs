/*
 * Declares office reads: the SediDto list, one Sede by id, the main Sede, all cities and targa
 * values, and a city check.
 */
using dratatro.umbraco.ModelsStandard.Sedi;
using System.Collections.Generic;

namespace Zalrador.Core.Services.Offices
{
    public interface IMotorCycleOfficeService
    {
        List<string> GetAllCities();
        List<string> GetAllTarga();
        Sede GetOfficeDetail(int id);
        SediDto GetOffices();
        Sede GetSedePrincipale();
        bool IsCityValid(string city);
    }
}
