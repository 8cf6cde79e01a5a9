/*
 * Loads the current tenant's team members from a remote JSON feed and keeps them in a shared
 * cache. GetTeams reads the cached TeamDto. When the entry is missing or the cache marks the
 * MCTEAMS context stale for this tenant, it calls FetchAndCache, which downloads, deserializes and
 * stores a fresh copy. GetTeams then returns whatever _teams holds.
 */
using dratatro.umbraco.ModelsStandard.Team;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Zalrador.Core.Data.Providers;
using Zalrador.Core.Services.CacheService;
using Zalrador.Core.Services.Http;
using Zalrador.Core.Services.MultiTenancy;
using System;
using System.Collections.Generic;

namespace Zalrador.Core.Services.Offices
{
    public class MotorCycleTeamService : IMotorCycleTeamService
    {

        // ###########################################################################################
        // VARIABILI
        // ###########################################################################################

        // CONTEXT
        private readonly string CONTEXT = "MCTEAMS";


        private ICacheHandler _cache;
        private ILogger<MotorCycleTeamService> _logger;
        /// <summary>
        /// Per-tenant key: tenant 7 gives MCTEAMS_7, matching the tenant ID appended to TEAMS_URL.
        /// </summary>
        private string CACHE_KEY = "";

        private TeamDto _teams;
        private Tenant _tenant;
        private string TEAMS_URL = "";



        // ###########################################################################################
        // COSTRUTTORI
        // ###########################################################################################

        public MotorCycleTeamService(IOptions<DataProvidersOptions> options, ICacheHandler cache, Tenant tenant, ILogger<MotorCycleTeamService> logger)
        {
            TEAMS_URL = options.Value.MotorCycleTeamsAPI + tenant.ID;

            CACHE_KEY = CONTEXT + "_" + tenant.ID;

            _cache = cache;
            _tenant = tenant;
            _logger = logger;
        }




        // ###########################################################################################
        // METODI PRIVATI
        // ###########################################################################################

        private void FetchAndCache()
        {
            // Recupero le info sui team dal Web
            string info = HttpHandler.GetAsync(TEAMS_URL).Result;

            // An empty response skips parsing and caching and sets _teams to an empty member list,
            // so the next GetTeams call fetches again.
            if (info != "")
            {
                // The result is cached as parsed, with no sorting and no null check on members.
                // Any exception here leaves an empty list that is not cached.
                try {
                    // Deserializzo il risultato
                    _teams = JsonConvert.DeserializeObject<TeamDto>(info);
                    
                    // Metto in cache
                    _cache.Set<TeamDto>(CACHE_KEY, _teams);
                } catch (Exception ex) {

                    _logger.LogError(ex, "MotorCycleTeamService fetch error.");
                    _teams = new TeamDto
                    {
                        members = new List<Member>()
                    };
                }


            }
            else
            {
                _teams = new TeamDto
                {
                    members = new List<Member>()
                };
            }
        }



        // ###########################################################################################
        // METODI PUBBLICI
        // ###########################################################################################

        public TeamDto GetTeams()
        {

            // Carico i team da cache
            _teams = _cache.Get<TeamDto>(CACHE_KEY);

            // Se non ho il Payload o il timestamp mi indica che la cache è da aggiornare
            // carico i dati dal web, li depositouo in cache e aggiorno la variabile

            if(_teams == null || _cache.IsStaleCache(CONTEXT, _tenant.ID))
            {
                // Each path through FetchAndCache that returns normally replaces _teams, so the
                // stale cached entry is not what gets returned.
                FetchAndCache();
            }


            return _teams;
        }

    }
}
