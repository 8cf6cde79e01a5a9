/*
 * Gathers the types used for an external site. DealersLocations ties one DealerExt, known by its
 * CodConc string, to a list of Sede offices from the Sedi namespace. Of the other classes, only
 * PaginaEditorialeDto holds a value, a node_url.
 */
using System.Collections.Generic;
using dratatro.umbraco.ModelsStandard.Sedi;

namespace dratatro.umbraco.ModelsStandard.ExternalSite
{
    public class SiteExt
    {
    }

    public class PaginaEditorialeDto
    {
        public string node_url { get; set; }
    }

    public class DealersLocations
    {
        public DealerExt Dealer { get; set; }
        public List<Sede> Sedi { get; set; }
    }

    public class DealerExt
    {
        public string CodConc { get; set; }
    }

    public class PromozioneFinanziamentoDto
    {
    }
}
