/*
 * Stores and reads vehicle images through the injected provider. Storing takes one uploaded image
 * and, for every value of ImageSizeVersions, asks an ImageSharp-based handler for a resized copy.
 * It then saves one record per version with that copy's hash, detected MIME type, dimensions and
 * size. Reads fetch bytes or metadata by vehicle, order and version, or by image id, and the URL
 * builders only format a lowercase relative path. Deletion removes either one vehicle's images or
 * every image.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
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
        public void VehicleImageStore(long IDVehicle, int IDDealer, string Name, int Order, byte[] Image) {
            var handler = new ImageSharpImageHandler(_imageServiceOptions);
            // Distinct removes enum members that share a numeric value, so each stored version
            // number is written once. Each version's numeric value becomes its ImageSizeVersion.
            foreach (var version in Enum.GetValues(typeof(ImageSizeVersions)).Cast<ImageSizeVersions>().Distinct()) {
                // Every version is cloned from the original upload, not from the previous version.
                var info = handler.CloneImageVersion(Image, version);
                // The hash covers the resized bytes, written as uppercase hex by
                // Convert.ToHexString. MIME type falls back to image/jpeg when DetectFormat gives
                // null. SizeKB rounds up: 1025 bytes gives (1025+1023)/1024 = 2, exactly 1024
                // bytes gives 1, and 0 bytes gives 0. LastUpdate is local time.
                _dataProvider.StoreVehicleImage(new VehicleImageRecord() {
                    IDVehicle = IDVehicle,
                    IDDealer = IDDealer,
                    ImageName = Name,
                    ImageOrder = Order,
                    ImageSizeVersion = (short)version,
                    ImageHash = Convert.ToHexString(SHA256.HashData(info.Image)),
                    ImageHashAlg = "SHA256",
                    MimeType = SixLabors.ImageSharp.Image.DetectFormat(info.Image)?.DefaultMimeType ?? "image/jpeg",
                    LastUpdate = DateTime.Now,
                    Width = info.Width,
                    Height = info.Height,
                    SizeKB = (info.Image.Length + 1023) / 1024,
                    ImageData = info.Image
                });
            }
        }
        public void VehicleImagesDeleteAll(long IDVehicle) {
            _dataProvider.DeleteAllVehicleImages(IDVehicle);
        }
        /// <summary>
        /// Removes the images of all vehicles, not of one.
        /// </summary>
        public void VehicleImagesDeleteAll() {
            _dataProvider.DeleteAllImages();
        }
        public int VehicleImagesCount(long IDVehicle) {
            return _dataProvider.GetVehicleImagesCount(IDVehicle);
        }
        public string VehicleUrlImage(long IDVehicle, int order, ImageSizeVersions version) {
            // Example: vehicle 7, order 2 and version Original give images/vehicles/7/2/original.
            return $"images/vehicles/{IDVehicle}/{order}/{version}".ToLower();
        }
        public string VehicleUrlMainImage(long IDVehicle, ImageSizeVersions version) {
            return $"images/vehicles/{IDVehicle}/0/{version}".ToLower();
        }
        public byte[] VehicleImage(long IDVehicle, int order, ImageSizeVersions version) {
            return _dataProvider.GetVehicleImage(IDVehicle, order, (int)version);
        }
        public byte[] VehicleImage(long IDVehicle, int order, int version) {
            return _dataProvider.GetVehicleImage(IDVehicle, order, version);
        }
        /// <summary>
        /// Looks up by image id alone, with no version argument.
        /// </summary>
        public byte[] VehicleImage(long IDImage) {
            return _dataProvider.GetVehicleImage(IDImage);
        }
        /// <summary>
        /// Formats the stored dimensions as WidthxHeight, for example 800x600. Returns an empty
        /// string when no metadata is found.
        /// </summary>
        public string VehicleImageSizeAsString(long IDVehicle, int order, ImageSizeVersions version) {
            var info = VehicleImageInfo(IDVehicle, order, version);
            if (info != null) return $"{info.Width}x{info.Height}";
            else return "";
        }
        /// <summary>
        /// Copies the record's metadata fields into the DTO; the image bytes are not included. The
        /// version defaults to Original, and the result is null when nothing is found.
        /// </summary>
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
