/*
 * Contract for producing a ready CacheUpdateService on demand.
 */
namespace Zalrador.Core.Services.CacheService
{
    public interface ICacheUpdateServiceFactory
    {
        public CacheUpdateService CreateService();
    }


}
