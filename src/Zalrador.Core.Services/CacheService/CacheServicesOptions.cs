/*
 * Holds two cache lifetimes in minutes: one for the server and one for clients.
 */
namespace Zalrador.Core.Services.CacheService
{
    public class CacheServicesOptions
    {
        public int CacheServerDurationInMinutes { get; set; }

        public int CacheClientDurationInMinutes { get; set; }
    }
}
