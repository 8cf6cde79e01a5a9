/*
 * Plain record of one stored size version of a vehicle image: keys, hash and type data, dimensions
 * and the raw bytes, filled and stored by VehiclesImagesProvider.
 */
using System;

namespace Zalrador.Core.Data.Models
{
    /// <summary>
    /// One stored version (size) of a stock car's image (table VehicleImages).
    /// </summary>
    public class VehicleImageRecord
    {
        public long IDImage { get; set; }
        public long IDVehicle { get; set; }
        public int IDDealer { get; set; }
        public string ImageName { get; set; }
        public string ImageHash { get; set; }
        public string ImageHashAlg { get; set; }
        public string MimeType { get; set; }
        public int ImageOrder { get; set; }
        /// <summary>
        /// Version 0 is the one GetVehicleImagesCount counts, so an image without a version-0 row
        /// is not counted.
        /// </summary>
        public short ImageSizeVersion { get; set; }
        public DateTime LastUpdate { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public int SizeKB { get; set; }
        /// <summary>
        /// Left null by GetVehicleImageInfo, which skips the bytes; only the GetVehicleImage
        /// methods read them.
        /// </summary>
        public byte[] ImageData { get; set; }
    }
}
