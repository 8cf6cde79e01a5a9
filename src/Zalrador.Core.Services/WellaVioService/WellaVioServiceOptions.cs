namespace Zalrador.Core.Services.WellaVioService
{
    public class WellaVioFilter
    {

        public long uid { get; set; }

        public int numeroRate { get; set; }

        public double importoAnticipo { get; set; }
    }
}

namespace Zalrador.Core.Services.WellaVioService
{
    /// <summary>
    /// The addresses of the WellaVio calls; unset, the service uses the creditpower.it ones.
    /// </summary>
    public class WellaVioServiceOptions
    {
        /// <summary>
        /// Only null falls back to the default; an empty string is used as given.
        /// </summary>
        public string UrlRate { get; set; }

        public string UrlFinanziamento { get; set; }
    }
}
