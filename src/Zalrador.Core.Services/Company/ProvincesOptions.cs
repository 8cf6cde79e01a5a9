/*
 * Holds a configurable Collection of provinces, each pairing a sigla string with a provincia
 * string.
 */
using System.Collections.ObjectModel;

namespace Zalrador.Core.Services.Company
{
    public class ProvincesOptions
    {
        public Collection<province> Province { get; set; }
    }

    public class province
    {
        public string sigla { get; set; }

        public string provincia { get; set; }
    }
}
