using Microsoft.Extensions.Caching.Memory;

namespace Zalrador.Core.Services.CacheService
{
    /// <summary>
    /// Interfaccia comune alle implementazioni
    /// </summary>
    public interface ICacheHandler
    {
        /// <summary>
        /// Returns default(T) when the key is missing or expired.
        /// </summary>
        T Get<T>(string key);


        /// <summary>
        /// Uses the handler's default expiry.
        /// </summary>
        T Set<T>(string key, T data);

        T Set<T>(string key, T data, MemoryCacheEntryOptions memoryCacheEntryOptions);

        /// <summary>
        /// Reports whether the context needs refreshing for the given ID.
        /// </summary>
        bool IsStaleCache(string context, string id);

        void Remove(string key);


        /// <summary>
        /// Removes a list of entries that start with the specified key prefix
        /// </summary>
        /// <param name="keyPrefix">The prefix to use for the items that need to be removed</param>
        void RemoveEntriesThatStartWithKeyPrefix(string keyPrefix);

        /// <summary>
        /// Removes every key this handler has recorded.
        /// </summary>
        void Clear();
    }
}
