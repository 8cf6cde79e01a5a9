/*
 * Holds one model of a range: an int id and Guid key, a name, grpMod, and its type and category
 * strings with their URLs. It also holds a Versioni list whose versioneDto entries carry only an
 * int id.
 */
using System;
using System.Collections.Generic;

namespace lanbevan.umbraco.ModelsStandard
{
    public class gammaDto
    {
        public int id { get; set; }
        public Guid key { get; set; }
        public string name { get; set; }
        public string grpMod { get; set; }
        public string urlTipologiaModello { get; set; }
        public string categoriaModello { get; set; }
        public string urlCategoriaModello { get; set; }
        public List<versioneDto> Versioni { get; set; }
    }

    public class versioneDto
    {
        public int id { get; set; }
    }
}
