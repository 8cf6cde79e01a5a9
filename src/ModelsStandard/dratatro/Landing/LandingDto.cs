/*
 * Holds a landing page's URL, its sections as SezioniDto entries and its gallery as a list of
 * strings.
 */
using System.Collections.Generic;
using dratatro.umbraco.ModelsStandard.Generic;

namespace dratatro.umbraco.ModelsStandard.Landing
{
    public class LandingDto
    {
        public string node_url { get; set; }
        public List<SezioniDto> lpSections { get; set; }
        public List<string> lpGallery { get; set; }
    }
}
