using Microsoft.Extensions.Options;
using Zalrador.Core.Data.Interfaces;
using Zalrador.Core.Data.Models;

namespace Zalrador.Core.Services.Images {
    public class VehicleImageService : IVehicleImageService {
        private IVehiclesImagesProvider _dataProvider;
        private ImageServiceOptions _imageServiceOptions;

        public VehicleImageService(IVehiclesImagesProvider dataProvider, IOptions<ImageServiceOptions> options) {
            _dataProvider = dataProvider;
            _imageServiceOptions = options.Value;
        }        
        public void VehicleImagesDeleteAll(long IDVehicle) {
            _dataProvider.DeleteAllVehicleImages(IDVehicle);
        }
        public void VehicleImagesDeleteAll() {
            _dataProvider.DeleteAllImages();
        }
        public int VehicleImagesCount(long IDVehicle) {
            return _dataProvider.GetVehicleImagesCount(IDVehicle);
        }
        public string VehicleUrlImage(long IDVehicle, int order, ImageSizeVersions version) {
            return string.Format($"images/vehicles/{IDVehicle}/{order}/{version}").ToLower();
        }
        public string VehicleUrlMainImage(long IDVehicle, ImageSizeVersions version) {
            return string.Format($"images/vehicles/{IDVehicle}/0/{version}").ToLower();
        }
        public byte[] VehicleImage(long IDVehicle, int order, ImageSizeVersions version) {
            return _dataProvider.GetVehicleImage(IDVehicle, order, (int)version);
        }
        public byte[] VehicleImage(long IDVehicle, int order, int version) {
            return _dataProvider.GetVehicleImage(IDVehicle, order, version);
        }
        public byte[] VehicleImage(long IDImage) {
            return _dataProvider.GetVehicleImage(IDImage);
        }
        public string VehicleImageSizeAsString(long IDVehicle, int order, ImageSizeVersions version) {
            var info = VehicleImageInfo(IDVehicle, order, version);
            if (info != null) return $"{info.Width}x{info.Height}";
            else return "";
        }
        public VehicleImageDTO VehicleImageInfo(long IDVehicle, int order, ImageSizeVersions version = ImageSizeVersions.Original) {
            var info = _dataProvider.GetVehicleImageInfo(IDVehicle, order, (int)version);
            if (info != null) return new VehicleImageDTO() {
                IDDealer = info.IDDealer,
                IDImage = info.IDImage,
                IDVehicle = info.IDVehicle,
                ImageHash = info.ImageHash,
                ImageHashAlg = info.ImageHashAlg,
                ImageName = info.ImageName,
                ImageOrder = info.ImageOrder,
                LastUpdate = info.LastUpdate,
                MimeType = info.MimeType,
                ImageSizeVersion = info.ImageSizeVersion,
                Width = info.Width,
                Height = info.Height,
                SizeKB = info.SizeKB
            };
            else return null;
        }

    } 
}
