/*
 * Describes a single pager entry: its index and link, and booleans marking whether it is enabled,
 * visible, current, first, last, previous, next or windowed.
 */
namespace Zalrador.Core.Services.Vehicles
{
    public class PagerItemDTO
    {
        public int ItemIndex { get; set; }
        public bool IsEnabled { get; set; }
        public string LinkedUrl { get; set; }
        public bool IsCurrentItem { get; set; }
        public bool IsFirstItem { get; set; }
        public bool IsLastItem { get; set; }
        public bool IsPreviousItem { get; set; }
        public bool IsNextItem { get; set; }
        public bool IsWindowedItem { get; set; }
        public bool IsVisible { get; set; }
    }
}
