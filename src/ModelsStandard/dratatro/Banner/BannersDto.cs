/*
 * Holds one banner's position as an int, node_sortOrder.
 */
namespace dratatro.umbraco.ModelsStandard.Banner
{
    public class BannersDto
    {
        public int node_sortOrder { get; set; }
    }
}
