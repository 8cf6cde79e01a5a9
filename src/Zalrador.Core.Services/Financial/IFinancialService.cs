/*
 * Declares the financing arithmetic over FinancingDTO and PresetParameters: maximum advance
 * payment, financed amount, instalment, TAN, TAEG and total credit cost. It also declares filters
 * that keep or drop stock vehicles by instalment or by a monthly payment.
 */
using Zalrador.Core.Data.Models;
using Zalrador.Core.Services.Vehicles;
using System.Collections.Generic;

namespace Zalrador.Core.Services.Financial
{
    public interface IFinancialService
    {
        double advancedPaymentMax(double importo, double importominumo);
        PresetParameters GetPresetValue(string type);
        double ImportoFinanziato(double importoErogato, FinancingDTO fincDTO);
        double GetRata(FinancingDTO fincDTO);
        bool FiltersVehicle(Vehicle v, FiltersDTO filters, List<PresetParameters> preset);
        List<Vehicle> GetFilterVehicleImportRata(List<Vehicle> stock, FiltersDTO filters);
        /// <summary>
        /// Unlike GetFilterVehicleImportRata, this overload takes the preset list from the caller.
        /// </summary>
        List<Vehicle> GetVehicleImportRata(List<Vehicle> stock, FiltersDTO filters, List<PresetParameters> preset);
        FinancingDTO GetDisableRate(FinancingDTO fincDTO);
        double GetTAEG(FinancingDTO fincDTO);
        double GetTAN(FinancingDTO fincDTO);
        double CostoTotaleDelCredito(FinancingDTO fincDDTO);
        /// <summary>
        /// Tests a single vehicle against a monthly payment value and returns a keep-or-drop flag.
        /// </summary>
        bool GetFiltersVehicleByLessThanMonthlyPayment(Vehicle v, double monthlyPayment);
    }
}
