/*
 * Reads and writes vehicle images in one table, whose rows are keyed by vehicle, display order and
 * size version. The reads return either the raw bytes or the metadata without bytes.
 * StoreVehicleImage replaces the row with the same key, and the two delete methods clear one
 * vehicle or the whole table. Deletes run as ExecuteDelete statements outside the change tracker.
 */
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using Zalrador.Core.Data.DataDbContexts;
using Zalrador.Core.Data.Interfaces;
using Zalrador.Core.Data.Models;

namespace Zalrador.Core.Data.Providers
{
    /// <summary>
    /// The car images over EF Core (SQLite): one row per image (car, order) and size version.
    /// </summary>
    public class VehiclesImagesProvider : IVehiclesImagesProvider
    {
        private readonly ImagesDbContext _context;
        private readonly DataProvidersOptions _options;

        public VehiclesImagesProvider(IOptions<DataProvidersOptions> options, ImagesDbContext context)
        {
            _options = options?.Value;
            _context = context;
        }

        public int GetVehicleImagesCount(long uid)
        {
            // Only version-0 rows are counted, so each image counts once whatever the number of
            // its sizes.
            return _context.VehicleImages.Count(i => i.IDVehicle == uid && i.ImageSizeVersion == 0);
        }

        public byte[] GetVehicleImage(long uid, int order, int version)
        {
            // Projecting to the bytes keeps the row untracked; returns null when that order and
            // version are missing.
            return _context.VehicleImages.Where(i => i.IDVehicle == uid && i.ImageOrder == order && i.ImageSizeVersion == version)
                .Select(i => i.ImageData).FirstOrDefault();
        }

        public byte[] GetVehicleImage(long idImage)
        {
            // Returns the first match, or null when no row has this ID.
            return _context.VehicleImages.Where(i => i.IDImage == idImage).Select(i => i.ImageData).FirstOrDefault();
        }

        public VehicleImageRecord GetVehicleImageInfo(long uid, int order, int version)
        {
            return _context.VehicleImages.AsNoTracking()
                .Where(i => i.IDVehicle == uid && i.ImageOrder == order && i.ImageSizeVersion == version)
                .Select(i => new VehicleImageRecord
                {
                    IDImage = i.IDImage,
                    IDVehicle = i.IDVehicle,
                    IDDealer = i.IDDealer,
                    ImageName = i.ImageName,
                    ImageHash = i.ImageHash,
                    ImageHashAlg = i.ImageHashAlg,
                    MimeType = i.MimeType,
                    ImageOrder = i.ImageOrder,
                    ImageSizeVersion = i.ImageSizeVersion,
                    LastUpdate = i.LastUpdate,
                    Width = i.Width,
                    Height = i.Height,
                    SizeKB = i.SizeKB
                }).FirstOrDefault();
        }

        public void StoreVehicleImage(VehicleImageRecord image)
        {
            // Deleting the row with the same vehicle, order and version first turns the insert
            // into a replace, so the key never holds two rows.
            _context.VehicleImages.Where(i => i.IDVehicle == image.IDVehicle && i.ImageOrder == image.ImageOrder && i.ImageSizeVersion == image.ImageSizeVersion)
                .ExecuteDelete();
            _context.VehicleImages.Add(image);
            _context.SaveChanges();
            // Detaching after saving keeps the context from holding the record and its bytes once
            // the call returns.
            _context.Entry(image).State = EntityState.Detached;
        }

        public void DeleteAllVehicleImages(long uid)
        {
            // Runs at once in the database; no SaveChanges is needed.
            _context.VehicleImages.Where(i => i.IDVehicle == uid).ExecuteDelete();
        }

        public void DeleteAllImages()
        {
            _context.VehicleImages.ExecuteDelete();
        }
    }
}
