/*
 * Read-only providers over several database contexts: motorcycle stock and accessories, motorcycle
 * images, model families and dealer sitemaps. Every query is AsNoTracking and is copied into a
 * list or a single object, so the results are detached from their context. No state is shared
 * apart from the injected contexts.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using Zalrador.Core.Data.DataDbContexts;
using Zalrador.Core.Data.Interfaces;
using Zalrador.Core.Data.Models;

namespace Zalrador.Core.Data.Providers
{
    /// <summary>
    /// The motorcycle stock of a dealer (or of its group) and the accessories of a bike, from SQLite.
    /// </summary>
    public class MotorCyclesProvider : IMotorCyclesProvider
    {
        private MotorCyclesDbContext _context;

        public MotorCyclesProvider(MotorCyclesDbContext context)
        {
            _context = context;
        }

        public IEnumerable<MotorCycle> GetVehicles(int dealerID, int? groupedID)
        {
            // Returns the dealer's own bikes plus, when groupedID is given, every bike of that
            // group; for dealer 5 and group 2, rows with DealerID 5 or GroupedID 2 match.
            return _context.MotorCycles.AsNoTracking()
                .Where(v => v.DealerID == dealerID || (groupedID != null && v.GroupedID == groupedID))
                .ToList();
        }

        public IList<MotorCycleAccessory> GetStandardAccessories(long uid)
        {
            return GetAccessories(uid, "S");
        }

        public IList<MotorCycleAccessory> GetFreeAccessories(long uid)
        {
            return GetAccessories(uid, "F");
        }

        public IList<MotorCycleAccessory> GetOptionalAccessories(long uid)
        {
            return GetAccessories(uid, "O");
        }

        /// <summary>
        /// The type code selects the set: "S" for standard, "F" for free and "O" for optional; an
        /// unknown vehicle gives an empty list.
        /// </summary>
        private IList<MotorCycleAccessory> GetAccessories(long uid, string type)
        {
            return _context.MotorCycleAccessories.AsNoTracking()
                .Where(a => a.UIDVehicle == uid && a.Type == type)
                .OrderBy(a => a.ID)
                .ToList();
        }
    }

    /// <summary>
    /// The images of the motorcycles, from SQLite.
    /// </summary>
    public class MotorCyclesImagesProvider : IMotorCyclesImagesProvider
    {
        private MotorCycleImagesDbContext _context;

        /// <summary>
        /// Only the context is kept.
        /// </summary>
        public MotorCyclesImagesProvider(IOptions<DataProvidersOptions> options, MotorCycleImagesDbContext context)
        {
            _context = context;
        }

        public int GetVehicleImagesCount(long uid)
        {
            // Counts link rows, one per image, however many size versions each image has.
            return _context.MotorCycleImageLinks.Count(l => l.UIDVehicle == uid);
        }

        public byte[] GetVehicleImage(long uid, int order, int version)
        {
            // The null-conditional makes a missing image or version return null rather than throw.
            return GetVehicleImageInfo(uid, order, version)?.ImageData;
        }

        public byte[] GetVehicleImage(long idImage, int version)
        {
            // idImage is matched against IDImageLink, the link's ID, not the image row's own ID;
            // returns null when that version is missing.
            return _context.MotorCycleImages.AsNoTracking()
                .Where(i => i.IDImageLink == idImage && i.ImageSizeVersion == version)
                .Select(i => i.ImageData)
                .FirstOrDefault();
        }

        public MotorCycleImage GetVehicleImageInfo(long uid, int order, int version)
        {
            // Include loads the link so that its vehicle and order can be filtered on and read by
            // the caller.
            return _context.MotorCycleImages.AsNoTracking().Include(i => i.ImageLink)
                .FirstOrDefault(i => i.ImageLink.UIDVehicle == uid && i.ImageLink.ImageOrder == order && i.ImageSizeVersion == version);
        }
    }

    /// <summary>
    /// The Infocar model families, from SQLite.
    /// </summary>
    public class InfocarDataProvider : IInfocarDataProvider
    {
        private InfocarDbContext _context;

        public InfocarDataProvider(InfocarDbContext context)
        {
            _context = context;
        }

        public IEnumerable<InfocarFamilies> GetAllFamilies()
        {
            // Ordered by brand, then by family within each brand.
            return _context.InfocarFamilies.AsNoTracking().OrderBy(f => f.Brand).ThenBy(f => f.Family).ToList();
        }
    }

    /// <summary>
    /// The sitemap of a dealer, from SQLite.
    /// </summary>
    public class SitemapsProvider : ISitemapsProvider
    {
        private SitemapsDbContext _context;

        public SitemapsProvider(SitemapsDbContext context)
        {
            _context = context;
        }

        public SitemapModel GetSitemap(int dealerID)
        {
            // Never returns null: a dealer without rows gets an empty, Loc-ordered URL list.
            return new SitemapModel
            {
                DealerID = dealerID,
                Urls = _context.SitemapUrls.AsNoTracking().Where(u => u.DealerID == dealerID).OrderBy(u => u.Loc).ToList()
            };
        }
    }
}
