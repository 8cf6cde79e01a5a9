/*
 * Builds the SOAP messages of the financing calls and reads their replies. A request is wrapped in
 * its envelope object, and ToXML serializes it with fixed soapenv and wv prefixes and no XML
 * declaration. The main reply is deserialized straight from XML with ParseXML. The durations reply
 * goes through ConvertXMLToJSON and ParseJSON instead, and ToWellaVioRateResponse then copes with
 * a repeated element that may arrive as an object or as an array. When a reply is missing, both
 * converters return an error object with code 1 in place of null.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Zalrador.Core.Data.WellaVioModels.JSON;

namespace Zalrador.Core.Data.WellaVioModels
{
    /// <summary>
    /// Requests to envelopes, replies to responses.
    /// </summary>
    public static class DataModelsHelpers
    {
        /// <summary>
        /// The envelope types use these constants in their XmlElement attributes, so changing one
        /// changes the serialized element namespaces too.
        /// </summary>
        public const string SoapNamespace = "http://schemas.xmlsoap.org/soap/envelope/";
        public const string WellaVioNamespace = "http://creditpower.it/wellavio";

        public static Envelope ToEnvelope(WellaVioRequest request)
        {
            return new Envelope { Body = new EnvelopeBody { wellaVioStockRequest = request } };
        }

        public static EnvelopeRate ToEnvelopeRate(WellaVioRateRequest request)
        {
            return new EnvelopeRate { BodyRate = new BodyRate { wellaVioStockDurateRequest = request } };
        }

        public static WellaVioResponse ToWellaVioResponse(Envelope envelope)
        {
            // A null envelope, body or response all give error code 1, so callers never receive
            // null.
            return envelope?.Body?.wellaVioStockResponse
                ?? new WellaVioResponse { CodiceErrore = 1, DescrizioneErrore = "Risposta vuota" };
        }

        public static WellaVioRateResponse ToWellaVioRateResponse(EnvelopeRateJsonRoot root)
        {
            var reply = root?.Envelope?.Body?.wellaVioStockDurateResponse;
            if (reply == null)
            {
                return new WellaVioRateResponse { CodiceErrore = 1, DescrizioneErrore = "Risposta vuota", InfoRate = new List<InfoRate>() };
            }
            // The JSON conversion makes a single InfoRate element an object and repeated ones an
            // array; absent or null gives none, an array gives its items, and an object gives one
            // item.
            var items = reply.InfoRate == null || reply.InfoRate.Type == JTokenType.Null ? new JToken[0]
                : reply.InfoRate is JArray array ? array.ToArray() : new[] { reply.InfoRate };
            return new WellaVioRateResponse
            {
                CodiceErrore = reply.CodiceErrore,
                DescrizioneErrore = reply.DescrizioneErrore,
                InfoRate = items.Select(i => i.ToObject<InfoRate>()).ToList()
            };
        }
    }

    public static class ParseHelpers
    {
        /// <summary>
        /// The JSON form of an XML document, with namespace prefixes and declarations left out.
        /// </summary>
        public static string ConvertXMLToJSON(string xml)
        {
            // XDocument.Parse throws on malformed XML.
            var document = XDocument.Parse(xml);
            foreach (var element in document.Descendants())
            {
                // Removing namespace declarations and prefixed attributes, then reducing names to
                // local names, turns "soapenv:Envelope" into "Envelope", the name
                // EnvelopeRateJsonRoot expects.
                element.Attributes().Where(a => a.IsNamespaceDeclaration || a.Name.Namespace != XNamespace.None).Remove();
                element.Name = element.Name.LocalName;
            }
            return JsonConvert.SerializeXNode(document);
        }

        public static string ToXML(this object value)
        {
            // Fixed prefixes replace the ones the serializer would otherwise generate.
            var namespaces = new XmlSerializerNamespaces();
            namespaces.Add("soapenv", DataModelsHelpers.SoapNamespace);
            namespaces.Add("wv", DataModelsHelpers.WellaVioNamespace);
            var builder = new StringBuilder();
            // Without the declaration, the output starts at the root element.
            using (var writer = XmlWriter.Create(builder, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                // Serializing by runtime type makes each envelope use its own XmlRoot; a null
                // value throws here.
                new XmlSerializer(value.GetType()).Serialize(writer, value, namespaces);
            }
            return builder.ToString();
        }

        public static T ParseXML<T>(this string xml) where T : class
        {
            using (var reader = new StringReader(xml))
            {
                // Throws InvalidOperationException when the XML root does not match T's XmlRoot.
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            }
        }

        public static T ParseJSON<T>(this string json) where T : class
        {
            return JsonConvert.DeserializeObject<T>(json);
        }
    }
}
