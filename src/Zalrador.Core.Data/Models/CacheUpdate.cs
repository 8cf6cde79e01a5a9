namespace Zalrador.Core.Data.Models
{
    /// <summary>
    /// A cache-update notification as stored: the context to refresh and the dealer ids joined by '-'.
    /// </summary>
    public class CacheUpdate
    {
        public int ID { get; set; }
        public string Context { get; set; }
        public string IDDealers { get; set; }
    }
}
