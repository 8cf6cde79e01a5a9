/*
 * Declares motorcycle image reads, either by image id or by vehicle id plus position, returning
 * bytes, metadata, size text, URLs and counts. It also defines ImageSizeVersions, the size levels
 * that ImageSharpImageHandler maps to pixel boxes.
 */
namespace Zalrador.Core.Services.Images
{
    public interface IMotorCycleImageService
    {
        byte[] VehicleImage(long IDImage, ImageSizeVersions version);
        byte[] VehicleImage(long IDImage, int version);



        /// <summary>
        /// Vehicle id plus order picks one image in that vehicle's sequence. The int overloads take
        /// the size level as a raw number instead of the enum.
        /// </summary>
        byte[] VehicleImage(long IDVehicle, int order, ImageSizeVersions version);
        byte[] VehicleImage(long IDVehicle, int order, int version);

        MotorCycleImageDTO VehicleImageInfo(long IDVehicle, int order, ImageSizeVersions version = ImageSizeVersions.Original);
        int VehicleImagesCount(long IDVehicle);
        string VehicleImageSizeAsString(long IDVehicle, int order, ImageSizeVersions version);
        string VehicleUrlImage(long IDVehicle, int order, ImageSizeVersions version);
        string VehicleUrlMainImage(long IDVehicle, ImageSizeVersions version);
    }
    public enum ImageSizeVersions
    {
        /// <summary>
        /// Original maps to a 1280×960 box, but the resizer keeps the source bytes unchanged when
        /// the source is smaller than that box on either side.
        /// </summary>
        Original = 0,
        Large = 1,
        Medium = 2,
        Small = 3,
        XSmall = 4,
        /// <summary>
        /// Gallery shares Large's value 1, so the resizer treats it as the 1024×768 box, or
        /// 768×1024 for portrait images.
        /// </summary>
        Gallery = Large
    }
}
