/*
 * Outcome codes OK, KO and STOP with the same names and values as the FordCRM esito enum; as a
 * distinct type, converting between them needs a cast.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using RestSharp;
using Zalrador.Core.Data.DataDbContexts;
using Zalrador.Core.Data.Models;
using Zalrador.Core.Data.Providers;
using Zalrador.Core.Services.CacheService;
using Zalrador.Core.Services.Company;
using Zalrador.Core.Services.MultiTenancy;
using Zalrador.Core.Services.Vehicles;

namespace Zalrador.Core.Services.TriumphLeads
{
    public enum esito
    {
        OK = 0,
        KO = 1,
        STOP = 2
    }
}
