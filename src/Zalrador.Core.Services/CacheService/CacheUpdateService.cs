/*
 * Stores, reads and deletes cache-update notifications through a provider, turning each
 * notification's dealer ID list into one dash-joined string and back again. Errors are logged and
 * not rethrown: storing reports them as false, reading returns what was collected so far, and
 * deleting only logs.
 */
using Microsoft.Extensions.Logging;
using Zalrador.Core.Data.Interfaces;
using Zalrador.Core.Data.Providers;
using System;
using System.Collections.Generic;
namespace Zalrador.Core.Services.CacheService
{
    public class CacheUpdateService : ICacheUpdateService
    {

        private ICacheUpdateProvider _cacheUpdateProvider;
        private ILogger<CacheUpdateService> _logger;

        public CacheUpdateService(ICacheUpdateProvider cacheUpdateProvider, ILogger<CacheUpdateService> logger)
        {
            _logger = logger;
            _cacheUpdateProvider = cacheUpdateProvider;
        }

        public bool StoreUpdateNotification(IList<CacheUpdateNotification> updateNotification)
        {
            try
            {
                foreach (var notification in updateNotification)
                {
                    _logger.LogInformation(notification.ToString());
                    // Example: Context banners with dealers 12 and 34 is stored as BANNERS and
                    // 12-34; a failure midway leaves earlier notifications stored and returns
                    // false.
                    _cacheUpdateProvider.Store(notification.Context.ToUpper(), string.Join("-", notification.IDDealers));
                }

                return true;
            }
            catch (Exception e)
            {
                _logger.LogError(e, "CacheUpdateService store error.");
                return false;
            }
        }

        public IList<CacheUpdateNotification> ReadAllUpdateNotifications()
        {
            var result = new List<CacheUpdateNotification>();
            try
            {

                char[] separator = new char[] { '-' };

                foreach (var updateEntity in _cacheUpdateProvider.Read())
                {
                    // Splitting on the dash reverses the join, so 12-34 reads back as 12 and 34.
                    result.Add(new CacheUpdateNotification
                    {
                        IDNotification = updateEntity.ID,
                        Context = updateEntity.Context,
                        IDDealers = new List<string>(updateEntity.IDDealers.Split(separator)),
                    });
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e, "CacheUpdateService read error.");
            }
            return result;
        }

        public void DeleteUpdateNotification(int ID)
        {
            try
            {
                // A failure here is only logged, and the method gives the caller no sign of it.
                _cacheUpdateProvider.Delete(ID);
            }
            catch (Exception e)
            {
                _logger.LogError(e, "CacheUpdateService delete error.");
            }
        }
    }
}
