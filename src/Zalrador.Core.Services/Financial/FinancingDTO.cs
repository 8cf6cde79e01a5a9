/*
 * Carries one vehicle's financing figures between callers and IFinancialService: advance payment
 * and its maximum, instalment amount, TAN, TAEG, total credit cost, financed amount and instalment
 * count. It also holds the preset in use and the instalment counts to disable. The nullable fields
 * can stay unset until a calculation fills them.
 */
using System.Collections.Generic;

namespace Zalrador.Core.Services.Financial
{
    public class FinancingDTO
    {
        public double? adavancedPayment { get; set; }
        public double? maxAdavancedPayment { get; set; }
        public double? importRata { get; set; }
        public double? tan { get; set; }
        public double? taeg { get; set; }
        public double? costoTotaleCredito { get; set; }
        public double? importFinanc { get; set; }
        public int? nrate { get; set; }
        public bool warranty { get; set; }
        public long idVehicle { get; set; }
        public PresetParameters presetParameter { get; set; }
        public List<int> disableRateNum { get; set; }

    }
}
