/*
 * Declares vehicle image access: bytes by vehicle id and order or by image id, VehicleImageDTO
 * metadata, URLs, counts and size text. It also declares storing an image with its dealer, name,
 * order and raw bytes, and deleting images.
 */
namespace Zalrador.Core.Services.Images
{
    public interface IVehicleImageService
    {
        byte[] VehicleImage(long IDVehicle, int order, ImageSizeVersions version);
        byte[] VehicleImage(long IDVehicle, int order, int version);
        byte[] VehicleImage(long IDImage);
        VehicleImageDTO VehicleImageInfo(long IDVehicle, int order, ImageSizeVersions version);
        string VehicleUrlImage(long IDVehicle, int order, ImageSizeVersions version);
        string VehicleUrlMainImage(long IDVehicle, ImageSizeVersions version);
        int VehicleImagesCount(long IDVehicle);
        void VehicleImageStore(long IDVehicle, int IDDealer, string Name, int Order, byte[] Image);
        void VehicleImagesDeleteAll(long IDVehicle);
        /// <summary>
        /// This overload takes no vehicle id, so its scope is wider than the per-vehicle delete
        /// above.
        /// </summary>
        void VehicleImagesDeleteAll();

        string VehicleImageSizeAsString(long IDVehicle, int order, ImageSizeVersions version);
    }
}
