using Zalrador.Core.Data.Models;

namespace Zalrador.Core.Data.Interfaces
{
    /// <summary>
    /// The car images database: each image of a car in its size versions.
    /// </summary>
    public interface IVehiclesImagesProvider
    {
        /// <summary>The number of images of a car (its original versions).</summary>
        int GetVehicleImagesCount(long uid);

        byte[] GetVehicleImage(long uid, int order, int version);

        byte[] GetVehicleImage(long idImage);

        VehicleImageRecord GetVehicleImageInfo(long uid, int order, int version);

        /// <summary>Stores one version of an image, in place of the one with the same car, order and version.</summary>
        void StoreVehicleImage(VehicleImageRecord image);

        void DeleteAllVehicleImages(long uid);

        void DeleteAllImages();
    }
}
