/*
 * Loads one vehicle through a data provider, derives a display body style for it, and fills its
 * accessory lists. Both public lookups return the provider's null unchanged; otherwise they
 * classify the body style, then make one accessory query and split it in memory by type code "L"
 * or "O" into description lists and full-object lists, plus standard accessory descriptions from a
 * separate query. The sold lookup also sets the image count. A separate comparer matches path
 * infos by case-insensitive OriginalValue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zalrador.Core.Data.Interfaces;
using Zalrador.Core.Data.Models;

namespace Zalrador.Core.Services.Vehicles
{
    public class MapPathInfoComparer : IEqualityComparer<MapPathInfo>
    {
        public bool Equals(MapPathInfo x, MapPathInfo y)
        {
            // A null argument makes the pair unequal, even when both arguments are null.
            if (ReferenceEquals(x, null) || ReferenceEquals(y, null))
                return false;

            // Lowercasing both sides makes "Img/A" and "img/a" equal, and two infos whose
            // OriginalValue are both null also compare equal.
            return x.OriginalValue?.ToLower() == y.OriginalValue?.ToLower();
        }

        public int GetHashCode(MapPathInfo obj)
        {
            int hash = 13;

            // Null or empty values hash to 13*7 = 91; otherwise the lowercased value's hash is
            // added to 91, so values that Equals treats as equal get the same hash.
            hash = string.IsNullOrEmpty(obj.OriginalValue) ? (hash * 7) : (hash * 7) + obj.OriginalValue.ToLower().GetHashCode();

            return hash;
        }
    }

    public class VehicleServiceMinimalVersion : IVehicleServiceMinimalVersion
    {
        private IVehiclesProvider _dataProvider;
        private IVehiclesImagesProvider _imageProvider;

        public VehicleServiceMinimalVersion(IVehiclesProvider dataProvider, IVehiclesImagesProvider imageProvider)
        {
            _dataProvider = dataProvider;
            _imageProvider = imageProvider;
        }

        /// <summary>
        /// Rules run top to bottom and the first match wins, so order matters: SW with type F gives
        /// SUV before Wagon can, A with type R gives Pick-up before Cabriolet, and MPW with type R
        /// gives Furgone before Monovolume.
        /// </summary>
        private string _SetCorrectBodyStyle(Vehicle v)
        {
            // VehicleType must be non-null, since it is uppercased without a check.
            string vehicleType = v.VehicleType.ToUpper().Trim();
            string vehicleBodyStyleCode = !string.IsNullOrWhiteSpace(v.BodyStyleCode) ? v.BodyStyleCode.ToUpper().Trim() : "";
            // A missing or blank length becomes 0; a non-numeric length makes Convert.ToInt32
            // throw FormatException.
            int length = !string.IsNullOrWhiteSpace(v.Length) ? Convert.ToInt32(v.Length) : 0;

            if (vehicleType == "M")
            {
                return "Moto";
            }

            if (vehicleType == "F" && (vehicleBodyStyleCode == "SW" || vehicleBodyStyleCode == "SUV" || vehicleBodyStyleCode == "FUO"))
            {
                return "SUV";
            }

            if (vehicleBodyStyleCode == "SW")
            {
                return "Wagon";
            }

            if (vehicleType == "R" && (vehicleBodyStyleCode == "A" || vehicleBodyStyleCode == "PU"))
            {
                return "Pick-up";
            }

            if (vehicleBodyStyleCode == "SH" || vehicleBodyStyleCode == "M" || vehicleBodyStyleCode == "MPV" || vehicleBodyStyleCode == "P" || vehicleBodyStyleCode == "PC" || vehicleBodyStyleCode == "PS" || vehicleBodyStyleCode == "S")
            {
                return "Furgone";
            }

            if (vehicleType == "R" && vehicleBodyStyleCode == "MPW")
            {
                return "Furgone";
            }

            // && binds tighter than ||, so CC always matches, while B2V matches only for a length
            // from 1 to 4100, e.g. 3900 gives City Car.
            if (vehicleBodyStyleCode == "CC" || vehicleBodyStyleCode == "B2V" && length > 0 && length <= 4100)
            {
                return "City Car";
            }

            // B2V with an unknown length (0) or one over 4100, e.g. 4500, gives Berlina; a
            // negative B2V length matches neither rule and ends at Altro.
            if ((vehicleBodyStyleCode == "B2V" && (length == 0 || length > 4100)) || vehicleBodyStyleCode == "B3V")
            {
                return "Berlina";
            }

            if (vehicleBodyStyleCode == "C2V" || vehicleBodyStyleCode == "C3V")
            {
                return "Coupé";
            }

            if (vehicleBodyStyleCode == "A")
            {
                return "Cabriolet";
            }

            if (vehicleBodyStyleCode == "MPW")
            {
                return "Monovolume";
            }

            if (vehicleBodyStyleCode == "CRV")
            {
                return "Crossover";
            }

            // Any combination no earlier rule matched, including an empty body style code, ends
            // here.
            return "Altro";
        }

        /// <summary>
        /// dealerID is used only to scope the accessory queries, not to load the vehicle.
        /// </summary>
        public Vehicle GetVehicle(long uid, int dealerID)
        {
            Vehicle v = _dataProvider.GetVehicle(uid);
            if (v != null)
            {
                v.BodyStyle = _SetCorrectBodyStyle(v);
                // All accessories are fetched once and split below by trimmed, uppercased Type, so
                // " l" counts as free.
                IList<VehicleAccessory> allVehicleAccessories = _dataProvider.GetAccessories(v.ID, dealerID, VehicleAccessoryType.All);

                // Accessori STANDARD
                IList<VehicleAccessoryStandard> allVehicleAccessoriesStd = _dataProvider.GetAccessoriesStandard(v.ID, dealerID);
                // Standard accessories come from their own query and keep only their descriptions.
                v.StandardAccessories = allVehicleAccessoriesStd.Select(s => s.Description).ToList();

                // Accessori LIBERI
                v.FreeAccessories = allVehicleAccessories.Where(va => va.Type.Trim().ToUpper() == "L")
                                                         .Select(s => s.Description).ToList();

                // Accessori OPZIONALI
                v.OptionalAccessories = allVehicleAccessories.Where(va => va.Type.Trim().ToUpper() == "O")
                                                             .Select(s => s.Description).ToList();

                // Nuovi Accessori LIBERI
                v.FreeAccessoriesEx = allVehicleAccessories.Where(va => va.Type.Trim().ToUpper() == "L")
                                                           .ToList();

                // Nuovi Accessori OPZIONALI
                v.OptionalAccessoriesEx = allVehicleAccessories.Where(va => va.Type.Trim().ToUpper() == "O")
                                                               .ToList();

            }

            return v;
        }

        /// <summary>
        /// Same steps as GetVehicle but reads the sold record; the image count is looked up by uid,
        /// while accessories use the loaded v.ID.
        /// </summary>
        public Vehicle GetVehicleSold(long uid, int dealerID)
        {
            Vehicle v = _dataProvider.GetVehicleSold(uid);
            if (v != null)
            {
                v.BodyStyle = _SetCorrectBodyStyle(v);
                v.ImagesCount = _imageProvider.GetVehicleImagesCount(uid);

                IList<VehicleAccessory> allVehicleAccessories = _dataProvider.GetAccessories(v.ID, dealerID, VehicleAccessoryType.All);

                // Accessori STANDARD
                IList<VehicleAccessoryStandard> allVehicleAccessoriesStd = _dataProvider.GetAccessoriesStandard(v.ID, dealerID);
                v.StandardAccessories = allVehicleAccessoriesStd.Select(s => s.Description).ToList();

                // Accessori LIBERI
                v.FreeAccessories = allVehicleAccessories.Where(va => va.Type.Trim().ToUpper() == "L")
                                                         .Select(s => s.Description).ToList();

                // Accessori OPZIONALI
                v.OptionalAccessories = allVehicleAccessories.Where(va => va.Type.Trim().ToUpper() == "O")
                                                             .Select(s => s.Description).ToList();

                // Nuovi Accessori LIBERI
                v.FreeAccessoriesEx = allVehicleAccessories.Where(va => va.Type.Trim().ToUpper() == "L")
                                                           .ToList();

                // Nuovi Accessori OPZIONALI
                v.OptionalAccessoriesEx = allVehicleAccessories.Where(va => va.Type.Trim().ToUpper() == "O")
                                                               .ToList();

            }

            return v;
        }
    }
}
