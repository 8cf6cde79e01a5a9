using System.Collections.Generic;

namespace Zalrador.Core.Data.WellaVioModels
{
    /// <summary>
    /// A WellaVio financing query: the car, its price, the advance and the number of instalments.
    /// </summary>
    public class WellaVioRequest
    {
        public string codiceDealer { get; set; }
        public long uid { get; set; }
        public double prezzoVeicolo { get; set; }
        public double importoAnticipo { get; set; }
        public int numeroRate { get; set; }
    }

    /// <summary>
    /// A WellaVio query of the durations available for a car's price and advance.
    /// </summary>
    public class WellaVioRateRequest
    {
        public string codiceDealer { get; set; }
        public long uid { get; set; }
        public double prezzoVeicolo { get; set; }
        public double importoAnticipo { get; set; }
    }

    /// <summary>
    /// The financing WellaVio offers (CodiceErrore 0), or its error.
    /// </summary>
    public class WellaVioResponse
    {
        public int CodiceErrore { get; set; }
        public string DescrizioneErrore { get; set; }
        public double ImportoFinanziato { get; set; }
        public int NumeroRate { get; set; }
        public double ImportoRata { get; set; }
        public double TAN { get; set; }
        public double TAEG { get; set; }
    }

    /// <summary>
    /// The durations WellaVio offers (CodiceErrore 0), or its error.
    /// </summary>
    public class WellaVioRateResponse
    {
        public int CodiceErrore { get; set; }
        public string DescrizioneErrore { get; set; }
        public List<InfoRate> InfoRate { get; set; }
    }

    /// <summary>
    /// One available duration and its instalment.
    /// </summary>
    public class InfoRate
    {
        public int NumeroRate { get; set; }
        public double ImportoRata { get; set; }
    }
}
