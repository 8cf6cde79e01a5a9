using Newtonsoft.Json.Linq;

namespace Zalrador.Core.Data.WellaVioModels.JSON
{
    /// <summary>
    /// The durations reply, as JSON (ParseHelpers.ConvertXMLToJSON of the SOAP XML, without prefixes).
    /// </summary>
    public class EnvelopeRateJsonRoot
    {
        public EnvelopeRateJson Envelope { get; set; }
    }

    public class EnvelopeRateJson
    {
        public BodyRateJson Body { get; set; }
    }

    public class BodyRateJson
    {
        public DurateResponseJson wellaVioStockDurateResponse { get; set; }
    }

    public class DurateResponseJson
    {
        public int CodiceErrore { get; set; }
        public string DescrizioneErrore { get; set; }

        /// <summary>One InfoRate element becomes an object, several an array.</summary>
        public JToken InfoRate { get; set; }
    }
}
