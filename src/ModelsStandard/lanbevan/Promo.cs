/*
 * Holds promotions together with their categories. A categoriaDto lists promotions in LinkedPromo
 * as Guid values, the same type as promoDto.key. Each promoDto also holds a Guid idCategoria, the
 * type of categoriaDto.key, so the two sides match on Guid keys rather than on the int id.
 * modelloLinkDto carries only a Guid key.
 */
using System;
using System.Collections.Generic;

namespace lanbevan.umbraco.ModelsStandard
{
    public class PromoCategoriaDto
    {
        public List<categoriaDto> categorie { get; set; }
        public List<promoDto> promozioni { get; set; }
    }

    public class categoriaDto
    {
        public Guid key { get; set; }
        public string urlName { get; set; }
        public string name { get; set; }
        public List<Guid> LinkedPromo { get; set; }
    }

    public class promoDto
    {
        public int id { get; set; }
        public Guid key { get; set; }
        public Guid idCategoria { get; set; }
        public int sortOrder { get; set; }
        public bool inHome { get; set; }
        public string urlName { get; set; }
        public List<modelloLinkDto> modello { get; set; }
    }

    public class modelloLinkDto
    {
        public Guid key { get; set; }
    }
}
