/*
 * Wraps a list of Evento entries, each known by its node id and URL.
 */
using System.Collections.Generic;

namespace dratatro.umbraco.ModelsStandard.News
{
    public class NewsDto
    {
        public List<Evento> Eventi { get; set; }
    }

    public class Evento
    {
        public int node_id { get; set; }
        public string node_url { get; set; }
    }
}
