/*
 * Stores, lists and deletes cache-update notices, deleting each one by its integer ID.
 */
using System.Collections.Generic;
using Zalrador.Core.Data.Models;

namespace Zalrador.Core.Data.Interfaces
{
    public interface ICacheUpdateProvider
    {
        void Store(string context, string idDealers);
        IEnumerable<CacheUpdate> Read();
        void Delete(int id);
    }
}
