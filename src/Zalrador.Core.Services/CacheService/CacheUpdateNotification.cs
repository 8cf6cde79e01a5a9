/*
 * Describes one cache update notice: a numeric id, a context name and the dealer ids it applies
 * to, with a readable summary.
 */
using System.Collections.Generic;

namespace Zalrador.Core.Services.CacheService
{
    public class CacheUpdateNotification
    {
        public int IDNotification { get; set; }
        public string Context { get; set; }
        public List<string> IDDealers { get; set; }

        public override string ToString()
        {
            // A null IDDealers list prints with no ids. For example, id 5, context stock and ids
            // ["12","40"] print as "Update notification ID: 5 for Context stock with ids: 12-40".
            return $"Update notification ID: {IDNotification} for Context {Context} with ids: {string.Join("-", IDDealers ?? new List<string>())}";
        }
    }
}
