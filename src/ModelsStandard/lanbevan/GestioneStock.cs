/*
 * Holds stock publishing data as two vehicle lists, each with a Used twin, plus lists of disabled
 * carlines as strings and disabled vehicles as long values. A long is the same type as
 * VehiclePers.UID. VehicleSinglePers wraps one VehiclePers with a pubblica flag, publishing dates
 * and offer texts.
 */
using System;
using System.Collections.Generic;

namespace lanbevan.umbraco.ModelsStandard
{
    public class GestioneStock
    {
        public List<VehicleSinglePers> Vehicles { get; set; }
        public List<VehicleSinglePers> VehiclesUsed { get; set; }
        public List<string> DisableCarline { get; set; }
        public List<string> DisableCarlineUsed { get; set; }
        public List<long> DisableVehicles { get; set; }
        public List<long> DisableVehiclesUsed { get; set; }
    }

    public class VehicleSinglePers
    {
        public VehiclePers vehicle { get; set; }
        public bool pubblica { get; set; }
        /// <summary>
        /// dataPub and finePub are non-nullable, so an unset date holds DateTime.MinValue, not
        /// null.
        /// </summary>
        public DateTime dataPub { get; set; }
        public DateTime finePub { get; set; }
        public bool isOffer { get; set; }
        public string descrizioneOfferta { get; set; }
        public string descrizioneFinanziamento { get; set; }
    }

    public class VehiclePers
    {
        public long UID { get; set; }
        /// <summary>
        /// Prices and finance figures are nullable, so a missing value is null, while 0 stays a
        /// real amount. DurataRata is the one whole-number figure.
        /// </summary>
        public double? RetailPrice { get; set; }
        public double? PrezzoOptional { get; set; }
        public double? firstSale { get; set; }
        public double? extrasale { get; set; }
        public string firstSalelbl { get; set; }
        public string extraSalelbl { get; set; }
        public string CondizioniDiVendita { get; set; }
        public double? PrezzoFinanziamento { get; set; }
        public string EtichettaPrezzoFinanziamento { get; set; }
        public double? RataMensile { get; set; }
        public double? Anticipo { get; set; }
        public int? DurataRata { get; set; }
        public double? tan { get; set; }
        public double? taeg { get; set; }
        public double? vfg { get; set; }
    }
}
