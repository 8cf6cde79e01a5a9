/*
 * Models a range as a list of Modello entries, each with a node id, a Guid key, a URL and its own
 * Versione list. Each Versione keeps mvPrice as a string and collegamentoFinanziamento as untyped
 * objects.
 */
using System;
using System.Collections.Generic;

namespace dratatro.umbraco.ModelsStandard.Gamma
{
    public class GammaDto
    {
        public List<Modello> Modelli { get; set; }
    }

    public class Modello
    {
        public int node_id { get; set; }
        public Guid node_key { get; set; }
        public string node_url { get; set; }
        public List<Versione> versioni { get; set; }
    }

    public class Versione
    {
        public string mvPrice { get; set; }
        public List<object> collegamentoFinanziamento { get; set; }
    }
}
