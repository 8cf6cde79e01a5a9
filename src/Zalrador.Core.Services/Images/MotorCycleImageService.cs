/*
 * Gives access to motorcycle images held by the injected data provider: image counts, raw bytes
 * looked up by vehicle, order and size version or by image id, and metadata mapped to a DTO. The
 * URL builders only format a lowercase relative path and never call the provider. Both typed and
 * int overloads for the version reach the same provider methods.
 */
using Microsoft.Extensions.Options;
using Zalrador.Core.Data.Interfaces;
using Zalrador.Core.Data.Models;

namespace Zalrador.Core.Services.Images {
    public class MotorCycleImageService : IMotorCycleImageService {
        private IMotorCyclesImagesProvider _dataProvider;
        private ImageServiceOptions _imageServiceOptions;

        public MotorCycleImageService(IMotorCyclesImagesProvider dataProvider, IOptions<ImageServiceOptions> options) {
            _dataProvider = dataProvider;
            _imageServiceOptions = options.Value;
        }
        public int VehicleImagesCount(long IDVehicle) {
            return _dataProvider.GetVehicleImagesCount(IDVehicle);
        }
        public string VehicleUrlImage(long IDVehicle, int order, ImageSizeVersions version) {
            // Example: vehicle 42, order 3 and version Original give
            // images/motorcycles/42/3/original, because the enum name is lowercased along with the
            // rest of the path.
            return string.Format($"images/motorcycles/{IDVehicle}/{order}/{version}").ToLower();
        }
        public string VehicleUrlMainImage(long IDVehicle, ImageSizeVersions version) {
            // Same path as VehicleUrlImage with the order fixed at 0, the slot used for the main
            // image.
            return string.Format($"images/motorcycles/{IDVehicle}/0/{version}" ).ToLower();
        }
        public byte[] VehicleImage(long IDVehicle, int order, ImageSizeVersions version) {
            // The enum is passed by its numeric value, so this overload and the int overload below
            // make the same provider call.
            return _dataProvider.GetVehicleImage(IDVehicle, order, (int)version);
        }
        public byte[] VehicleImage(long IDVehicle, int order, int version) {
            return _dataProvider.GetVehicleImage(IDVehicle, order, version);
        }
        public byte[] VehicleImage(long IDImage, ImageSizeVersions version) {
            return _dataProvider.GetVehicleImage(IDImage, (int)version);
        }
        public byte[] VehicleImage(long IDImage, int version) {
            return _dataProvider.GetVehicleImage(IDImage, version);
        }
        /// <summary>
        /// Any image that has metadata gets the fixed text 1024x768. When VehicleImageInfo returns
        /// null, the result is an empty string.
        /// </summary>
        public string VehicleImageSizeAsString(long IDVehicle, int order, ImageSizeVersions version) {
            var info = VehicleImageInfo(IDVehicle, order, version);
            if (info != null) return $"1024x768";
            else return "";
        }
        /// <summary>
        /// The version defaults to Original. IDVehicle is taken from info.ImageLink.UIDVehicle.
        /// When the provider finds no record, the result is null.
        /// </summary>
        public MotorCycleImageDTO VehicleImageInfo(long IDVehicle, int order, ImageSizeVersions version = ImageSizeVersions.Original) {
            var info = _dataProvider.GetVehicleImageInfo(IDVehicle, order, (int)version);
            if (info != null) return new MotorCycleImageDTO() {
                IDImage = info.IDImage,
                IDVehicle = info.ImageLink.UIDVehicle,
                ImageOrder = info.ImageOrder,
                LastUpdate = info.LastUpdate,
                MimeType = info.MimeType                
            };
            else return null;
        }

    } 
}
