// Stands in for the LEAP lead API: an OAuth2 token endpoint (client credentials grant) that issues tokens to
// the configured client, and the CreateLEAPLead endpoint that checks the bearer token (unknown or expired: 401)
// and the lead (missing required parts: 400), keeps it and answers 200; beyond the configured number of leads
// per minute it answers 429.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;

namespace Stubs
{
    public sealed class LeapApiServer : IDisposable
    {
        private const int TOKEN_SECONDS = 3600;

        private readonly StubServer _server;
        private readonly string _clientId;
        private readonly string _clientSecret;
        private readonly int _maxLeadsPerMinute;
        private readonly ConcurrentDictionary<string, DateTime> _tokens = new ConcurrentDictionary<string, DateTime>();
        private readonly List<DateTime> _accepted = new List<DateTime>();
        private readonly ConcurrentQueue<JObject> _leads = new ConcurrentQueue<JObject>();

        public string TokenUrl => _server.BaseUrl + "/oauth2/token";
        public string LeadUrl => _server.BaseUrl + "/LeapAPIService/process-engine/rt/CreateLEAPLead";

        /// <summary>The leads accepted, as received.</summary>
        public IReadOnlyList<JObject> Leads => _leads.ToList();

        public LeapApiServer(string clientId, string clientSecret, int maxLeadsPerMinute = int.MaxValue)
        {
            _clientId = clientId;
            _clientSecret = clientSecret;
            _maxLeadsPerMinute = maxLeadsPerMinute;
            _server = new StubServer(app =>
            {
                app.MapPost("/oauth2/token", (HttpRequest request) => Token(request));
                app.MapPost("/LeapAPIService/process-engine/rt/CreateLEAPLead", (HttpRequest request) => CreateLead(request));
            });
        }

        private IResult Token(HttpRequest request)
        {
            if (!request.HasFormContentType)
            {
                return Results.BadRequest(new { error = "invalid_request" });
            }
            var form = request.ReadFormAsync().GetAwaiter().GetResult();
            if (form["grant_type"] != "client_credentials")
            {
                return Results.BadRequest(new { error = "unsupported_grant_type" });
            }
            if (form["client_id"] != _clientId || form["client_secret"] != _clientSecret)
            {
                return Results.Json(new { error = "invalid_client" }, statusCode: 401);
            }
            string token = Guid.NewGuid().ToString("N");
            _tokens[token] = DateTime.UtcNow.AddSeconds(TOKEN_SECONDS);
            return Results.Json(new
            {
                token_type = "Bearer",
                access_token = token,
                expires_in = TOKEN_SECONDS,
                consented_on = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                scope = form["scope"].ToString()
            });
        }

        private IResult CreateLead(HttpRequest request)
        {
            string authorization = request.Headers.Authorization.ToString();
            string token = authorization.StartsWith("Bearer ") ? authorization.Substring(7) : "";
            if (!_tokens.TryGetValue(token, out DateTime expires) || expires < DateTime.UtcNow)
            {
                return Results.Json(new { error = "invalid_token" }, statusCode: 401);
            }

            JObject lead;
            try
            {
                lead = JObject.Parse(new StreamReader(request.Body).ReadToEndAsync().GetAwaiter().GetResult());
            }
            catch (Exception ex)
            {
                return Results.BadRequest(new { error = "invalid_json", message = ex.Message });
            }

            var missing = new List<string>();
            foreach (var path in new[] { "LeadSource.SourceCode", "LeadSource.DealerCode", "LeadSource.CampaignCode", "LeadSource.DealerCountryCode", "CustomerInfo.LastName" })
            {
                if (string.IsNullOrWhiteSpace((string)lead.SelectToken(path))) missing.Add(path);
            }
            if (!(lead.SelectToken("CustomerContacts.CustomerContactInfo") is JArray contacts) || contacts.Count == 0)
            {
                missing.Add("CustomerContacts.CustomerContactInfo");
            }
            if (missing.Count > 0)
            {
                return Results.BadRequest(new { error = "invalid_lead", missing });
            }

            lock (_accepted)
            {
                DateTime now = DateTime.UtcNow;
                _accepted.RemoveAll(t => t < now.AddMinutes(-1));
                if (_accepted.Count >= _maxLeadsPerMinute)
                {
                    return Results.Json(new { error = "too_many_requests" }, statusCode: 429);
                }
                _accepted.Add(now);
                _leads.Enqueue(lead);
                return Results.Json(new { LeadId = _leads.Count });
            }
        }

        public void Dispose()
        {
            _server.Dispose();
        }
    }
}
