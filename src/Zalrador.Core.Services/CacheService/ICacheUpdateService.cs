/*
 * Declares how CacheUpdateNotification batches are stored with a success flag, read back all
 * together, and deleted one at a time by ID.
 */
using System.Collections.Generic;

namespace Zalrador.Core.Services.CacheService
{
    public interface ICacheUpdateService
    {
        bool StoreUpdateNotification(IList<CacheUpdateNotification> updateNotification);
        IList<CacheUpdateNotification> ReadAllUpdateNotifications();
        void DeleteUpdateNotification(int ID);
    }
}
