/*
 * Wraps a list of Promozione entries. Each keeps its node id, URL and sort order, a category
 * string and an inHome flag. Its end date and model are kept as strings, not as parsed types.
 */
using System.Collections.Generic;

namespace dratatro.umbraco.ModelsStandard.Promozioni
{
    public class PromozioniDto
    {
        public List<Promozione> promozioni { get; set; }
    }

    public class Promozione
    {
        public int node_id { get; set; }
        public string node_url { get; set; }
        public int node_sortOrder { get; set; }
        public string promoCategory { get; set; }
        public bool inHome { get; set; }
        public string promoEndDate { get; set; }
        public string promoModel { get; set; }
    }
}
