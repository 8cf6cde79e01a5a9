/*
 * Calls two SOAP endpoints, one for available instalment rates and one for financing information.
 * Each call serializes the request into an envelope and posts it as text/xml through a new
 * RestClient with a three-second timeout. The reply is then mapped to a response object. Any
 * exception becomes a response with CodiceErrore 1 and a description holding the exception message
 * and the raw reply text.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Xml.Serialization;
using Zalrador.Core.Data.WellaVioModels;
using RestSharp;
using Microsoft.Extensions.Options;

namespace Zalrador.Core.Services.WellaVioService
{
    public class WellaVioService : IWellaVioService
    {
        private const string URL_RATE = "https://creditpower.it/CreditPower/soap/wellaviostockdurate.wsdl";
        private const string URL_FINANZIAMENTO = "https://creditpower.it/CreditPower/soap/wellaviostock.wsdl";
        private readonly string _urlRate;
        private readonly string _urlFinanziamento;

        /// <summary>
        /// Options may be null, and each URL falls back to its constant on its own when its value
        /// is missing.
        /// </summary>
        public WellaVioService(IOptions<WellaVioServiceOptions> options = null)
        {
            _urlRate = options?.Value?.UrlRate ?? URL_RATE;
            _urlFinanziamento = options?.Value?.UrlFinanziamento ?? URL_FINANZIAMENTO;
        }

        public WellaVioRateResponse GetRateDisponibili(WellaVioRateRequest request)
        {
            // Declared outside the try block so the catch can report the reply text. It stays null
            // when the failure happens before a reply arrives.
            string xmlResponse = null;
            try
            {
                string xml = DataModelsHelpers.ToEnvelopeRate(request).ToXML();
                // Removes every occurrence of Rate from the serialized XML, in element names and
                // text alike, before sending.
                xml = xml.Replace("Rate", "");


                var client = new RestClient(new RestClientOptions()
                {
                    Timeout = TimeSpan.FromSeconds(3)
                });
                var rqst = new RestRequest(_urlRate, Method.Post);
                rqst.AddHeader("Content-Type", "text/xml");
                rqst.AddParameter("text/xml", xml, ParameterType.RequestBody);

                var response = client.Execute(rqst);
                xmlResponse = response.Content;

                // The rate reply is converted from XML to JSON and parsed into a JSON envelope
                // model. The financing reply, by contrast, is deserialized from XML directly.
                return DataModelsHelpers.
                    ToWellaVioRateResponse(
                    ParseHelpers.ConvertXMLToJSON(response.Content).
                    ParseJSON<Zalrador.Core.Data.WellaVioModels.JSON.EnvelopeRateJsonRoot>()
                    );
            }
            catch (Exception ex)
            {
                // InfoRate is an empty list so callers can enumerate it even on failure.
                return new WellaVioRateResponse
                {
                    CodiceErrore = 1,// FatalError, managed by Umbraco
                    DescrizioneErrore = ex.Message + " Response content " + xmlResponse,
                    InfoRate = new List<InfoRate>()
                };
            }
        }

        public WellaVioResponse GetInfoFinanziamento(WellaVioRequest request)
        {
            string xmlResponse = null;
            try
            {
                string xml = DataModelsHelpers.ToEnvelope(request).ToXML();
                var client = new RestClient(new RestClientOptions()
                {
                    Timeout = TimeSpan.FromSeconds(3)
                });
                var rqst = new RestRequest(_urlFinanziamento, Method.Post);
                rqst.AddHeader("Content-Type", "text/xml");
                rqst.AddParameter("text/xml", xml, ParameterType.RequestBody);

                var response = client.Execute(rqst);
                xmlResponse = response.Content;
                // A missing or malformed reply makes parsing throw, which leads to the error
                // response below.
                var responseObj = response.Content.ParseXML<Envelope>();

                return DataModelsHelpers.ToWellaVioResponse(responseObj);
            }
            catch (Exception ex)
            {
                return new WellaVioResponse
                {
                    CodiceErrore = 1,// FatalError, managed by Umbraco
                    DescrizioneErrore = ex.Message + " Response content " + xmlResponse
                };
            }
        }

    }
}
