// Stands in for the FordCRM SOAP service (Crm.asmx, operation getDatiDws) that the Ford leads are sent to:
// SoapCore serves the library's own FordCrmSoap contract; every lead received is kept and answered with its
// EsitoDws, OK when the lead holds its required fields, KO (with the missing fields) when it does not.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using SoapCore;
using TorreRio.FordCRMService;

namespace Stubs
{
    public sealed class FordCrmServer : IDisposable
    {
        private readonly StubServer _server;

        public FordCrmService Service { get; } = new FordCrmService();

        /// <summary>The service address (LeadIntegrationServiceOptions.CrmEndpoint).</summary>
        public string Url => _server.BaseUrl + "/WsCrm/Crm.asmx";

        public FordCrmServer()
        {
            _server = new StubServer(
                app => ((IApplicationBuilder)app).UseSoapEndpoint<FordCrmSoap>("/WsCrm/Crm.asmx", new SoapEncoderOptions(), SoapSerializer.XmlSerializer),
                services =>
                {
                    services.AddSoapCore();
                    services.AddSingleton<FordCrmSoap>(Service);
                });
        }

        public void Dispose()
        {
            _server.Dispose();
        }
    }

    public class FordCrmService : FordCrmSoap
    {
        private readonly ConcurrentQueue<LeadDws> _leads = new ConcurrentQueue<LeadDws>();

        /// <summary>The leads received, in order.</summary>
        public IReadOnlyList<LeadDws> Leads => _leads.ToList();

        public getDatiDwsResponse getDatiDws(getDatiDwsRequest request)
        {
            var esiti = new List<EsitoDws>();
            foreach (var lead in request?.Body?.leadDws ?? new LeadDws[0])
            {
                _leads.Enqueue(lead);
                var missing = new List<string>();
                if (string.IsNullOrWhiteSpace(lead.id)) missing.Add("id");
                if (string.IsNullOrWhiteSpace(lead.dealer)) missing.Add("dealer");
                if (string.IsNullOrWhiteSpace(lead.campagna)) missing.Add("campagna");
                if (string.IsNullOrWhiteSpace(lead.cognome)) missing.Add("cognome");
                if (string.IsNullOrWhiteSpace(lead.email) && string.IsNullOrWhiteSpace(lead.telefono)) missing.Add("email/telefono");
                esiti.Add(new EsitoDws
                {
                    id = lead.id,
                    Esito = missing.Count == 0 ? "OK" : "KO",
                    Errore = missing.Count == 0 ? "" : "Campi obbligatori mancanti: " + string.Join(", ", missing)
                });
            }
            return new getDatiDwsResponse(new getDatiDwsResponseBody(esiti.ToArray()));
        }

        public Task<getDatiDwsResponse> getDatiDwsAsync(getDatiDwsRequest request)
        {
            return Task.FromResult(getDatiDws(request));
        }

        public getEsitoAutoXyResponse getEsitoAutoXy(getEsitoAutoXyRequest request)
        {
            return new getEsitoAutoXyResponse(new getEsitoAutoXyResponseBody(new EsitoLeadExt[0]));
        }

        public Task<getEsitoAutoXyResponse> getEsitoAutoXyAsync(getEsitoAutoXyRequest request)
        {
            return Task.FromResult(getEsitoAutoXy(request));
        }

        public getEsitoCarAffinityResponse getEsitoCarAffinity(getEsitoCarAffinityRequest request)
        {
            return new getEsitoCarAffinityResponse(new getEsitoCarAffinityResponseBody(new EsitoLeadExt[0]));
        }

        public Task<getEsitoCarAffinityResponse> getEsitoCarAffinityAsync(getEsitoCarAffinityRequest request)
        {
            return Task.FromResult(getEsitoCarAffinity(request));
        }

        public getEsitoDriveKResponse getEsitoDriveK(getEsitoDriveKRequest request)
        {
            return new getEsitoDriveKResponse(new getEsitoDriveKResponseBody(new EsitoLeadExt[0]));
        }

        public Task<getEsitoDriveKResponse> getEsitoDriveKAsync(getEsitoDriveKRequest request)
        {
            return Task.FromResult(getEsitoDriveK(request));
        }

        public getDatiConfigurazioniResponse getDatiConfigurazioni(getDatiConfigurazioniRequest request)
        {
            return new getDatiConfigurazioniResponse(new getDatiConfigurazioniResponseBody(new Configurazioni[0]));
        }

        public Task<getDatiConfigurazioniResponse> getDatiConfigurazioniAsync(getDatiConfigurazioniRequest request)
        {
            return Task.FromResult(getDatiConfigurazioni(request));
        }
    }
}
