/*
 * Gets an access token with one POST of the client-credentials grant to the configured token URL,
 * reading the JSON reply into LEAPBearerToken. Callers get an empty string on every failure path
 * and must test for it, since no exception escapes.
 */
using System;
using Newtonsoft.Json;
using RestSharp;

namespace Zalrador.Core.Services.FordCRM
{
    /// <summary>
    /// Asks the LEAP token endpoint for an access token with the configured client credentials
    /// (OAuth2 client credentials grant); an empty token when it fails.
    /// </summary>
    public class LEAPOAuth2
    {
        private LeadIntegrationServiceOptions _options;

        public LEAPOAuth2(LeadIntegrationServiceOptions options = null)
        {
            // A null argument gets a default options object, so the class can also be built with
            // no arguments.
            _options = options ?? new LeadIntegrationServiceOptions();
        }

        public string GetAccessToken()
        {
            try
            {
                var client = new RestClient(_options.LeapTokenUrl);
                var request = new RestRequest { Method = Method.Post };
                request.AddParameter("grant_type", "client_credentials");
                // A null id or secret is still sent, as an empty value, rather than left out.
                request.AddParameter("client_id", _options.LeapClientId ?? "");
                request.AddParameter("client_secret", _options.LeapClientSecret ?? "");
                // The scope parameter is added only when a scope is set.
                if (!string.IsNullOrEmpty(_options.LeapScope))
                {
                    request.AddParameter("scope", _options.LeapScope);
                }

                var response = client.Execute(request);
                if (!response.IsSuccessful || string.IsNullOrEmpty(response.Content))
                {
                    return "";
                }

                var token = JsonConvert.DeserializeObject<LEAPBearerToken>(response.Content);
                return token?.access_token ?? "";
            }
            catch (Exception)
            {
                return "";
            }
        }
    }
}
