using System.Xml.Serialization;

namespace Zalrador.Core.Data.WellaVioModels
{
    /// <summary>
    /// The SOAP envelope of the financing call (wellaviostock): the request out, the response back.
    /// </summary>
    [XmlRoot("Envelope", Namespace = DataModelsHelpers.SoapNamespace)]
    public class Envelope
    {
        [XmlElement(Namespace = DataModelsHelpers.SoapNamespace)]
        public EnvelopeBody Body { get; set; }
    }

    public class EnvelopeBody
    {
        [XmlElement(Namespace = DataModelsHelpers.WellaVioNamespace)]
        public WellaVioRequest wellaVioStockRequest { get; set; }

        [XmlElement(Namespace = DataModelsHelpers.WellaVioNamespace)]
        public WellaVioResponse wellaVioStockResponse { get; set; }
    }

    /// <summary>
    /// The SOAP envelope of the durations call (wellaviostockdurate). Its element names carry "Rate",
    /// which the service strips before sending: EnvelopeRate, BodyRate become Envelope, Body.
    /// </summary>
    [XmlRoot(Namespace = DataModelsHelpers.SoapNamespace)]
    public class EnvelopeRate
    {
        [XmlElement(Namespace = DataModelsHelpers.SoapNamespace)]
        public BodyRate BodyRate { get; set; }
    }

    public class BodyRate
    {
        [XmlElement(Namespace = DataModelsHelpers.WellaVioNamespace)]
        public WellaVioRateRequest wellaVioStockDurateRequest { get; set; }
    }
}
