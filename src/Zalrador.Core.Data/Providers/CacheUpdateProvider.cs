/*
 * Keeps a queue of cache-update requests in a database table. Store writes one row at once, Read
 * returns every row by ascending ID, and Delete removes a row by ID.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Zalrador.Core.Data.DataDbContexts;
using Zalrador.Core.Data.Interfaces;
using Zalrador.Core.Data.Models;

namespace Zalrador.Core.Data.Providers
{
    public class CacheUpdateProvider : ICacheUpdateProvider
    {
        private CacheUpdateDbContext _context;

        public CacheUpdateProvider(CacheUpdateDbContext context)
        {
            _context = context;
        }

        public void Store(string context, string idDealers)
        {
            _context.CacheUpdates.Add(new CacheUpdate { Context = context, IDDealers = idDealers });
            _context.SaveChanges();
        }

        public IEnumerable<CacheUpdate> Read()
        {
            // Untracked and copied into a list, so the rows can be deleted while the caller walks
            // them.
            return _context.CacheUpdates.AsNoTracking().OrderBy(u => u.ID).ToList();
        }

        public void Delete(int id)
        {
            // ExecuteDelete runs straight in the database without SaveChanges; an unknown ID
            // deletes nothing and does not throw.
            _context.CacheUpdates.Where(u => u.ID == id).ExecuteDelete();
        }
    }
}
