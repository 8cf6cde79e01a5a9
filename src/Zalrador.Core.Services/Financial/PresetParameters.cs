/*
 * Holds one preset of financing settings, tagged with Brand and TipoUsato. Every number is
 * nullable, so a field left null reads as not configured rather than zero.
 */
namespace Zalrador.Core.Services.Financial
{
    //Struttura dati relativa alla Configurazione del Marcheting Snapshot
    public class PresetParameters
    {
        public string Brand { get; set; }
        public string TipoUsato { get; set; }
        public int? DurataPredefinita { get; set; }
        public int? ImportoPreSelezionato { get; set; }
        public double? ImportoMinimoFinanziamento { get; set; }
        /// <summary>
        /// TAN is the nominal annual rate used in Italian consumer credit. TAEG, bounded here by
        /// TAEGMax, is the effective annual rate that includes charges.
        /// </summary>
        public double? TAN { get; set; }
        public double? SpeseFinanziamento { get; set; }
        public double? PercentualeValoreVero { get; set; }
        public double? ImpostaDiBollo { get; set; }
        public double? MinimoImpostaDiBollo { get; set; }
        public double? EstrattoConto { get; set; }
        public double? EstrattoContoMax { get; set; }
        public double? Sir { get; set; }
        public double? TAEGMax { get; set; }
        public double? MiniCollisione { get; set; }
    }
}
