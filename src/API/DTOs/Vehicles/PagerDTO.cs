/*
 * Describes one pager state: its items, which item is current, the page count, the page size, and
 * previous and next page strings.
 */
using System.Collections.Generic;
namespace Zalrador.Core.Services.Vehicles
{
    public class PagerDTO
    {
        public IList<PagerItemDTO> PagerItems { get; set; }
        public int CurrentItemIndex { get; set; }
        public int TotalPages { get; set; }
        public bool IsCurrentItemWindowed { get; set; }
        public int pageSize { get; set; }
        public string prevPage { get; set; }
        public string nextPage { get; set; }
    }
}
