/*
 * Read-only contracts for motorcycle stock, accessories, images, model families and sitemaps, plus
 * the InfocarFamilies entity that InfocarDbContext maps.
 */
using System.Collections.Generic;
using Zalrador.Core.Data.Models;

namespace Zalrador.Core.Data.Interfaces
{
    public interface IMotorCyclesProvider
    {
        /// <summary>
        /// groupedID is nullable, like MotorCycle.GroupedID.
        /// </summary>
        IEnumerable<MotorCycle> GetVehicles(int dealerID, int? groupedID);
        IList<MotorCycleAccessory> GetStandardAccessories(long uid);
        IList<MotorCycleAccessory> GetFreeAccessories(long uid);
        IList<MotorCycleAccessory> GetOptionalAccessories(long uid);
    }

    public interface IMotorCyclesImagesProvider
    {
        int GetVehicleImagesCount(long uid);
        byte[] GetVehicleImage(long uid, int order, int version);
        byte[] GetVehicleImage(long idImage, int version);
        MotorCycleImage GetVehicleImageInfo(long uid, int order, int version);
    }

    public interface IInfocarDataProvider
    {
        IEnumerable<InfocarFamilies> GetAllFamilies();
    }

    /// <summary>
    /// A model family of the Infocar vehicle data (table InfocarFamilies).
    /// </summary>
    public class InfocarFamilies
    {
        /// <summary>
        /// ID is the key by EF Core convention, because no attribute or mapping names another key.
        /// </summary>
        public int ID { get; set; }
        public string Brand { get; set; }
        public string Family { get; set; }
    }

    public interface ISitemapsProvider
    {
        /// <summary>
        /// Returns a SitemapModel, which carries the dealer id and its list of SitemapUrl rows.
        /// </summary>
        SitemapModel GetSitemap(int dealerID);
    }
}
