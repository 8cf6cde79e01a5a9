/*
 * Declares one read returning all InfocarFamilies entries as a list.
 */
using Zalrador.Core.Data.Interfaces;
using System.Collections.Generic;

namespace Zalrador.Core.Services.Vehicles
{
    public interface IInfocarDataService
    {
        List<InfocarFamilies> GetAllFamilies();
    }
}
