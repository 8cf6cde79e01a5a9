/*
 * Computes car financing from configured presets. ImportoFinanziato adds fees and stamp duty to
 * the amount disbursed, GetRata turns the financed amount into a monthly annuity, and Flows lists
 * instalments plus statement costs. GetTAEG and CostoTotaleDelCredito both work from those flows
 * and from ImportoErogato, which reverses the financed-amount formula. FiltersVehicle combines
 * these steps to test a car against a monthly budget, and GetDisableRate tests each standard
 * duration against the preset's minimum and TAEG cap. Apart from the presets fixed at
 * construction, no state is kept.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Options;
using Zalrador.Core.Data.Models;
using Zalrador.Core.Services.Vehicles;

namespace Zalrador.Core.Services.Financial
{
    /// <summary>
    /// The financing presets of the site ("Marketing Snapshot"), one per brand and kind of car.
    /// </summary>
    public class FinancialServiceOptions
    {
        /// <summary>
        /// Missing configuration leaves this null, which the constructor replaces with an empty
        /// list.
        /// </summary>
        public List<PresetParameters> Presets { get; set; }
    }

    /// <summary>
    /// Financing of a car by the usual annuity formulas: the amount financed is the amount disbursed
    /// (price less advance) plus the preset's fees and stamp duty; the instalment is the French annuity at
    /// the TAN; the TAEG is the yearly rate at which the amount disbursed equals the instalments and the
    /// yearly statement costs.
    /// </summary>
    public class FinancialService : IFinancialService
    {
        /// <summary>
        /// Candidate durations in months, each tested by GetDisableRate.
        /// </summary>
        private static readonly int[] DURATIONS = { 12, 24, 36, 48, 60, 72, 84 };

        private readonly List<PresetParameters> _presets;

        public FinancialService(IOptions<FinancialServiceOptions> options)
        {
            _presets = options?.Value?.Presets ?? new List<PresetParameters>();
        }

        /// <summary>The largest advance that still leaves the minimum amount to finance.</summary>
        public double advancedPaymentMax(double importo, double importominumo)
        {
            // Price 20000 with minimum 5000 allows 15000; a minimum above the price gives 0.
            return Math.Max(0, importo - importominumo);
        }

        public PresetParameters GetPresetValue(string type)
        {
            // Case-insensitive on TipoUsato; the first match wins, and null comes back when none
            // matches.
            return _presets.FirstOrDefault(p => string.Equals(p.TipoUsato, type, StringComparison.OrdinalIgnoreCase));
        }

        public double ImportoFinanziato(double importoErogato, FinancingDTO fincDTO)
        {
            var preset = fincDTO.presetParameter ?? new PresetParameters();
            // Disbursed 10000, fees 300, stamp duty 2% with minimum 16: duty is 200, so 10500 is
            // financed.
            return Math.Round(importoErogato + (preset.SpeseFinanziamento ?? 0) + Bollo(importoErogato, preset), 2);
        }

        public double GetRata(FinancingDTO fincDTO)
        {
            int n = Durata(fincDTO);
            double capital = fincDTO.importFinanc ?? 0;
            // TAN is a yearly percentage, so dividing by 1200 gives the monthly fraction: 6
            // becomes 0.005.
            double r = GetTAN(fincDTO) / 1200;
            if (n <= 0 || capital <= 0)
            {
                return 0;
            }
            // French annuity; 10500 at r 0.005 over 36 months gives about 319.43, and a zero rate
            // splits the capital evenly.
            return Math.Round(r == 0 ? capital / n : capital * r / (1 - Math.Pow(1 + r, -n)), 2);
        }

        public bool FiltersVehicle(Vehicle v, FiltersDTO filters, List<PresetParameters> preset)
        {
            // An empty Brand or TipoUsato acts as a wildcard; ordering false before true puts a
            // brand-specific preset ahead of a generic one.
            var parameters = (preset ?? new List<PresetParameters>())
                .Where(p => string.IsNullOrEmpty(p.Brand) || string.Equals(p.Brand, v.Brand, StringComparison.OrdinalIgnoreCase))
                .Where(p => string.IsNullOrEmpty(p.TipoUsato) || string.Equals(p.TipoUsato, v.MacroUsageCode, StringComparison.OrdinalIgnoreCase))
                .OrderBy(p => string.IsNullOrEmpty(p.Brand)).FirstOrDefault();
            // Sale price when positive, otherwise the retail price, otherwise 0.
            double price = v.SalePrice > 0 ? v.SalePrice.Value : v.RetailPrice ?? 0;
            double erogato = price - (filters.advancePayment ?? 0);
            // Rejected when no preset applies, nothing is left to finance, or the amount is below
            // the preset minimum.
            if (parameters == null || erogato <= 0 || erogato < (parameters.ImportoMinimoFinanziamento ?? 0))
            {
                return false;
            }
            // tan and nrate stay null, so the rate and duration come from the preset's TAN and
            // default duration.
            var financing = new FinancingDTO { presetParameter = parameters, adavancedPayment = filters.advancePayment };
            financing.importFinanc = ImportoFinanziato(erogato, financing);
            // Without a monthly limit, every financeable car passes.
            return !filters.importRata.HasValue || GetRata(financing) <= filters.importRata.Value;
        }

        public List<Vehicle> GetFilterVehicleImportRata(List<Vehicle> stock, FiltersDTO filters)
        {
            // Uses the payments stored on each car, not computed ones; without a limit, the same
            // list instance comes back.
            return filters.importRata.HasValue
                ? stock.Where(v => GetFiltersVehicleByLessThanMonthlyPayment(v, filters.importRata.Value)).ToList()
                : stock;
        }

        public List<Vehicle> GetVehicleImportRata(List<Vehicle> stock, FiltersDTO filters, List<PresetParameters> preset)
        {
            return stock.Where(v => FiltersVehicle(v, filters, preset)).ToList();
        }

        /// <summary>The durations not offered: too small an amount, or a TAEG above the preset's maximum.</summary>
        public FinancingDTO GetDisableRate(FinancingDTO fincDTO)
        {
            var preset = fincDTO.presetParameter ?? new PresetParameters();
            // ImportoErogato does not depend on n, so the minimum check disables all durations or
            // none; the TAEG cap can differ per duration.
            fincDTO.disableRateNum = DURATIONS.Where(n =>
            {
                var withDuration = WithDurata(fincDTO, n);
                return ImportoErogato(withDuration) < (preset.ImportoMinimoFinanziamento ?? 0)
                    || (preset.TAEGMax.HasValue && GetTAEG(withDuration) > preset.TAEGMax.Value);
            }).ToList();
            // The same object is changed and returned.
            return fincDTO;
        }

        public double GetTAEG(FinancingDTO fincDTO)
        {
            double erogato = ImportoErogato(fincDTO);
            var flows = Flows(fincDTO);
            if (erogato <= 0 || flows.Count == 0)
            {
                return 0;
            }
            // Bisection over yearly rates from 0 to 1; the result is therefore confined to 0–100%.
            double low = 0, high = 1;
            for (int i = 0; i < 100; i++)
            {
                double x = (low + high) / 2;
                // Payment k is discounted by (1+x)^(k/12); present value falls as x rises, so a
                // value above the disbursed amount means the rate is too low.
                double present = flows.Select((flow, k) => flow / Math.Pow(1 + x, (k + 1) / 12.0)).Sum();
                if (present > erogato)
                {
                    low = x;
                }
                else
                {
                    high = x;
                }
            }
            // A hundred halvings narrow the interval far below the two-decimal rounding.
            return Math.Round((low + high) / 2 * 100, 2);
        }

        public double GetTAN(FinancingDTO fincDTO)
        {
            // An explicit tan overrides the preset's.
            return fincDTO.tan ?? fincDTO.presetParameter?.TAN ?? 0;
        }

        public double CostoTotaleDelCredito(FinancingDTO fincDDTO)
        {
            var flows = Flows(fincDDTO);
            // All payments less the amount disbursed: 36 × 319.43 plus three statement costs,
            // minus 10000.
            return flows.Count == 0 ? 0 : Math.Round(flows.Sum() - ImportoErogato(fincDDTO), 2);
        }

        public bool GetFiltersVehicleByLessThanMonthlyPayment(Vehicle v, double monthlyPayment)
        {
            // A non-positive stored value never qualifies, so either field alone can let a car
            // through.
            return (v.MonthlyPayment > 0 && v.MonthlyPayment <= monthlyPayment) || (v.PF_ValoreRata > 0 && v.PF_ValoreRata <= monthlyPayment);
        }

        private static int Durata(FinancingDTO fincDTO)
        {
            // An explicit nrate wins, then the preset default, else 0, which makes GetRata 0 and
            // Flows empty.
            return fincDTO.nrate ?? fincDTO.presetParameter?.DurataPredefinita ?? 0;
        }

        /// <summary>Stamp duty: its percentage of the amount disbursed, not below its minimum.</summary>
        private static double Bollo(double importoErogato, PresetParameters preset)
        {
            // 10000 at 2% with minimum 16 gives 200; 500 at 2% gives 10, so the minimum of 16
            // applies.
            return Math.Max(importoErogato * (preset.ImpostaDiBollo ?? 0) / 100, preset.MinimoImpostaDiBollo ?? 0);
        }

        /// <summary>The amount disbursed of an amount financed (ImportoFinanziato reversed).</summary>
        private static double ImportoErogato(FinancingDTO fincDTO)
        {
            var preset = fincDTO.presetParameter ?? new PresetParameters();
            double net = (fincDTO.importFinanc ?? 0) - (preset.SpeseFinanziamento ?? 0);
            double rate = (preset.ImpostaDiBollo ?? 0) / 100;
            double byRate = net / (1 + rate);
            // Reversing 10500: 10200 / 1.02 = 10000, whose duty of 200 clears the minimum, so
            // 10000; otherwise the fixed minimum is subtracted.
            return byRate * rate >= (preset.MinimoImpostaDiBollo ?? 0) ? byRate : net - (preset.MinimoImpostaDiBollo ?? 0);
        }

        /// <summary>The monthly payments: the instalment, plus the statement cost every 12 months and at the end.</summary>
        private List<double> Flows(FinancingDTO fincDTO)
        {
            int n = Durata(fincDTO);
            double rata = GetRata(fincDTO);
            double statement = fincDTO.presetParameter?.EstrattoConto ?? 0;
            // With n 36, statements fall on 12, 24 and 36; with n 30, on 12, 24 and 30, so the
            // last month is never charged twice.
            return Enumerable.Range(1, Math.Max(n, 0)).Select(k => rata + (k % 12 == 0 || k == n ? statement : 0)).ToList();
        }

        private static FinancingDTO WithDurata(FinancingDTO fincDTO, int n)
        {
            // A copy, so testing durations leaves the caller's object untouched; only the fields
            // these calculations read are copied.
            return new FinancingDTO
            {
                importFinanc = fincDTO.importFinanc,
                tan = fincDTO.tan,
                nrate = n,
                presetParameter = fincDTO.presetParameter
            };
        }
    }
}
