/*
 * Loads one tenant's offices from an HTTP office API, merges in offices of linked tenants, caches
 * the results per tenant, and answers queries about them. Public queries call GetOffices, which
 * reads two cached lists and, when the main one is missing or flagged stale, calls FetchAndCache.
 * FetchAndCache deserializes the same JSON twice, appends linked tenants' offices to the first
 * copy only, caches both copies, then runs GenerateOfficeInfos. GenerateOfficeInfos classifies
 * each office by its labels and builds relative URLs under a third cache key. Instance fields are
 * overwritten by every GetOffices call, so later steps in a method rely on that call coming first.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Zalrador.Core.Data.Providers;
using Zalrador.Core.Services.CacheService;
using Zalrador.Core.Services.Http;
using Zalrador.Core.Services.MultiTenancy;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using lanbevan.umbraco.ModelsStandard;

namespace Zalrador.Core.Services.Offices
{
    /// <summary>
    /// Each instance is bound to one tenant, and its URLs and cache keys are built from that
    /// tenant's ID in the constructor.
    /// </summary>
    public class OfficeService : IOfficeService
    {
        private ICacheHandler _cache;
        private ILogger<OfficeService> _logger;
        /// <summary>
        /// Holds the tenant's own offices plus any merged from linked tenants. On failed or empty
        /// fetches it is the same empty object as the field below.
        /// </summary>
        private sediMapsDto _offices;
        /// <summary>
        /// Comes from a separate deserialization, so offices appended to _offices never appear
        /// here.
        /// </summary>
        private sediMapsDto _officesWithoutLinkedRetailers;
        /// <summary>
        /// Enabled tenants, searched for retailers linked to this tenant. The list is empty when
        /// built with the shorter constructor.
        /// </summary>
        private readonly IList<Tenant> _tenants;
        private Tenant _tenant;
        private readonly string CONTEXT = "OFFICES";
        /// <summary>
        /// With tenant ID "t1", the three keys become "OFFICES_t1", "OFFICES_t1_wr" and
        /// "OFFICES_t1_officeinfos".
        /// </summary>
        private string CACHE_KEY = "";
        private string CACHE_KEY_WITHOUT_RETAILERS = "";
        private string CACHE_KEY_OFFICEINFOS = "";
        private string OFFICES_BASE_URL = "";
        /// <summary>
        /// The tenant ID is appended to the base URL with no separator, so the configured base must
        /// end where the ID belongs.
        /// </summary>
        private string OFFICES_URL = "";

        List<sedeDto> _emptyOffices = new List<sedeDto>();
        /// <summary>
        /// Offices fetched from linked retailer tenants; GenerateOfficeInfos types any office whose
        /// id appears here as Rivenditore.
        /// </summary>
        List<sedeDto> _officesRetailersOnly = new List<sedeDto>();

        /// <summary>
        /// Maps office id to its type and relative URLs.
        /// </summary>
        Dictionary<int, OfficeInfos> _officeInfos = new Dictionary<int, OfficeInfos>();

        public OfficeService(IOptions<DataProvidersOptions> options, ICacheHandler cache, Tenant tenant, ILogger<OfficeService> logger, IOptionsSnapshot<MultitenancyOptions> multitenancyoptions)
        {
            OFFICES_BASE_URL = options.Value.OfficeAPI;
            OFFICES_URL = options.Value.OfficeAPI + tenant.ID;
            CACHE_KEY = CONTEXT + "_" + tenant.ID;
            CACHE_KEY_WITHOUT_RETAILERS = CONTEXT + "_" + tenant.ID + "_wr";
            CACHE_KEY_OFFICEINFOS = CONTEXT + "_" + tenant.ID + "_officeinfos";
            _cache = cache;
            // Only tenants with Enabled set are kept for the linked-retailer search.
            _tenants = multitenancyoptions.Value.Tenants.Where(t => t.Enabled == true).ToList();
            _tenant = tenant;
            _logger = logger;
        }

        public OfficeService(IOptions<DataProvidersOptions> options, ICacheHandler cache, Tenant tenant, ILogger<OfficeService> logger)
        {
            OFFICES_BASE_URL = options.Value.OfficeAPI;
            OFFICES_URL = options.Value.OfficeAPI + tenant.ID;
            CACHE_KEY = CONTEXT + "_" + tenant.ID;
            CACHE_KEY_WITHOUT_RETAILERS = CONTEXT + "_" + tenant.ID + "_wr";
            CACHE_KEY_OFFICEINFOS = CONTEXT + "_" + tenant.ID + "_officeinfos";
            _cache = cache;
            // An empty tenant list makes AddLinkedRetailersOffices skip all linked retailer
            // fetches.
            _tenants = new List<Tenant>();
            _tenant = tenant;
            _logger = logger;
        }

        private void FetchAndCache()
        {
            // Blocks on the asynchronous request via Result. An empty-string response is treated
            // as no data.
            string json = HttpHandler.GetAsync(OFFICES_URL).Result;

            if (json != "")
            {
                try
                {
                    _offices = JsonConvert.DeserializeObject<sediMapsDto>(json);
                    _officesWithoutLinkedRetailers = JsonConvert.DeserializeObject<sediMapsDto>(json);
                    // Linked offices are appended before the Set calls, so the cached main list
                    // already includes them.
                    AddLinkedRetailersOffices();
                    // Parent dealer offices are merged only when this tenant is itself a retailer.
                    if (_tenant.Retailer != null) AddLinkedDealerOffices();
                    _cache.Set(CACHE_KEY, _offices);
                    _cache.Set(CACHE_KEY_WITHOUT_RETAILERS, _officesWithoutLinkedRetailers);
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Error reading offices from " + OFFICES_URL);
                    // On a parse failure, nothing is written under either office key and both
                    // fields point to one empty object.
                    _offices = new sediMapsDto() { maps = new List<mapsJsonDto>(), sedi = new List<sedeDto>() };
                    _officesWithoutLinkedRetailers = _offices;
                }
            }
            else
            {
                _offices = new sediMapsDto() { maps = new List<mapsJsonDto>(), sedi = new List<sedeDto>() };
                _officesWithoutLinkedRetailers = _offices;
            }

            // Runs on every path, so an empty office list still yields an empty, cached info
            // dictionary.
            GenerateOfficeInfos();
        }
        /// <summary>
        /// Appends one linked tenant's offices straight into _offices.sedi without caching; the
        /// caller caches afterwards. An empty response or any parse error leaves the lists
        /// unchanged.
        /// </summary>
        private void FetchAndCacheLinkedOffices(string linkedTenantID, bool isRetailerTenant = false)
        {
            string json = HttpHandler.GetAsync(OFFICES_BASE_URL + linkedTenantID).Result;

            if (json != "")
            {
                try
                {
                    var tmpOffices = JsonConvert.DeserializeObject<sediMapsDto>(json);
                    _offices.sedi.AddRange(tmpOffices.sedi);

                    if (isRetailerTenant) 
                    {
                        //A total list of retailer offices for future uses
                        _officesRetailersOnly.AddRange(tmpOffices.sedi);
                    }
                }
                catch
                {
                }
            }
        }
        /// <summary>
        /// Checks label keys case-insensitively by substring, with the first match winning in the
        /// order officina, carrozzeria, quick, rivenditore. A key like "Officina Quick" gives
        /// Officina. Dictionary.Add throws if two offices share an id, for example one returned by
        /// both this tenant and a linked tenant.
        /// </summary>
        private void GenerateOfficeInfos()
        {
            if (_offices != null && _offices.sedi != null)
            {
                // A fresh dictionary replaces any earlier entries rather than merging with them.
                _officeInfos = new Dictionary<int, OfficeInfos>();

                foreach (var office in _offices.sedi)
                {
                    OfficeType otype = OfficeType.Tutti;

                    if (office.labels.Any(kvp => kvp.Key.ToLower().Contains("officina")))
                    {
                        otype = OfficeType.Officina;
                    }
                    else if (office.labels.Any(kvp => kvp.Key.ToLower().Contains("carrozzeria")))
                    {
                        otype = OfficeType.Carrozzeria;
                    }
                    else if (office.labels.Any(kvp => kvp.Key.ToLower().Contains("quick")))
                    {
                        otype = OfficeType.Quicklane;
                    }
                    else if (office.labels.Any(kvp => kvp.Key.ToLower().Contains("rivenditore")) || _officesRetailersOnly.Any(o => o.id == office.id))
                    {
                        otype = OfficeType.Rivenditore;
                    }

                    if (otype == OfficeType.Tutti)
                    {
                        // Untyped offices go under "/dove-siamo". For example, urlName "roma" with
                        // id 12 gives "/dove-siamo/roma-12".
                        _officeInfos.Add(office.id, new OfficeInfos
                        {
                            Type = otype,
                            RelativeUrl = $"/dove-siamo/{office.urlName}-{office.id}",
                            ParentRelativeUrl = $"/dove-siamo"
                        });
                    }
                    else
                    {
                        // Typed offices nest under "/altre-sedi/" followed by the plural form of
                        // their type.
                        _officeInfos.Add(office.id, new OfficeInfos
                        {
                            Type = otype,
                            RelativeUrl = $"/altre-sedi/{otype.ToPluralString()}/{office.urlName}-{office.id}",
                            ParentRelativeUrl = $"/altre-sedi/{otype.ToPluralString()}"
                        });
                    }
                }

                _cache.Set(CACHE_KEY_OFFICEINFOS, _officeInfos);
            }
        }
        /// <summary>
        /// Selects tenants whose retailer has this tenant as parent and has
        /// ShowRetailerOfficesInParentContainer set. It fetches each one in turn, flagging them as
        /// retailer sources.
        /// </summary>
        private void AddLinkedRetailersOffices()
        {
            if (_tenants != null && _tenants.Count > 0)
            {
                var linkedRetailerTenants = _tenants.Where(t => t.Retailer != null && t.Retailer.HasParent && t.Retailer.ParentID == _tenant.ID && t.Retailer.ShowRetailerOfficesInParentContainer).ToList();
                if (linkedRetailerTenants != null && linkedRetailerTenants.Count > 0)
                {
                    foreach (Tenant item in linkedRetailerTenants)
                    {
                        FetchAndCacheLinkedOffices(item.ID, true);
                    }
                }
            }
        }
        private void AddLinkedDealerOffices()
        {
            // The parent's offices are merged without being recorded as retailer offices.
            if (_tenant.Retailer.HasParent && !string.IsNullOrEmpty(_tenant.Retailer.ParentID) && _tenant.Retailer.ShowParentOffices)
            {
                FetchAndCacheLinkedOffices(_tenant.Retailer.ParentID);
            }
        }

        /// <summary>
        /// GetOffices runs first so a refetch regenerates the infos before GetAllOfficeInfos
        /// reloads them from cache. An unknown id yields a Tutti entry with empty URLs instead of
        /// null.
        /// </summary>
        public OfficeInfos GetOfficeInfos(int id)
        {
            OfficeInfos infos;
            GetOffices();
            GetAllOfficeInfos();

            if (_officeInfos.TryGetValue(id, out infos))
            {
                return infos;
            }

            // When not found we're assuming a generic offices
            return new OfficeInfos
            {
                Type = OfficeType.Tutti,
                RelativeUrl = "",
                ParentRelativeUrl = ""
            };
        }
        public int GetOfficeInfosCount(OfficeType officeType)
        {
            GetOffices();
            GetAllOfficeInfos();
            // Counts entries of the given type in the freshly reloaded dictionary.
            return _officeInfos.Count(o => o.Value.Type == officeType);
        }
        /// <summary>
        /// Regeneration uses whatever _offices currently holds, so callers run GetOffices before
        /// this.
        /// </summary>
        private Dictionary<int, OfficeInfos> GetAllOfficeInfos()
        {
            _officeInfos = _cache.Get<Dictionary<int, OfficeInfos>>(CACHE_KEY_OFFICEINFOS);
            if (_officeInfos == null || _cache.IsStaleCache(CONTEXT, _tenant.ID))
            {
                GenerateOfficeInfos();
            }
            return _officeInfos;
        }

        public sediMapsDto GetOffices()
        {
            // Both lists are reloaded from cache on every call. Only a missing main list or the
            // tenant's stale flag triggers a refetch.
            _offices = _cache.Get<sediMapsDto>(CACHE_KEY);
            _officesWithoutLinkedRetailers = _cache.Get<sediMapsDto>(CACHE_KEY_WITHOUT_RETAILERS);
            if (_offices == null || _cache.IsStaleCache(CONTEXT, _tenant.ID))
            {
                FetchAndCache();
            }
            return _offices;
        }
        public List<sedeDto> GetOfficialOffices()
        {
            GetOffices();

            // When there are no official offices, returns the shared _emptyOffices instance;
            // otherwise it returns a new filtered list.
            if (!_offices.sedi.Any(s => s.isSedeUfficiale))
            {
                return _emptyOffices;
            }

            return _offices.sedi.Where(s => s.isSedeUfficiale).ToList();
        }
        /// <summary>
        /// With Tutti, every unofficial office is returned. With any other type, only unofficial
        /// offices whose info entry has that type are kept, so offices classified Tutti are
        /// dropped.
        /// </summary>
        public List<sedeDto> GetUnOfficialOffices(OfficeType officeType = OfficeType.Tutti)
        {
            GetOffices();
            // Loads the office info in cache if not already loaded
            GetAllOfficeInfos();

            if (_offices.sedi.Any(s => !s.isSedeUfficiale))
            {
                // Filter only the offices we need
                var filtered = _offices.sedi.Where(s => !s.isSedeUfficiale).ToList();

                if (officeType != OfficeType.Tutti)
                {
                    // Ids of offices carrying the requested type, taken from the info dictionary
                    // loaded just above.
                    var keys = _officeInfos.Where(o => o.Value.Type == officeType).Select(o => o.Key).ToList();

                    filtered = filtered.Where(un => keys.Contains(un.id)).ToList();
                }

                return filtered;
            }

            return _emptyOffices;
        }

        /// <summary>
        /// Reads the own-tenant list, so offices merged from linked tenants are excluded.
        /// </summary>
        public List<sedeDto> GetOfficialOfficesWithoutRetailer()
        {
            GetOffices();

            if (!_officesWithoutLinkedRetailers.sedi.Any(s => s.isSedeUfficiale))
            {
                return _emptyOffices;
            }

            return _officesWithoutLinkedRetailers.sedi.Where(s => s.isSedeUfficiale).ToList();
        }

        /// <summary>
        /// Same as the method above, but for non-official offices in the own-tenant list.
        /// </summary>
        public List<sedeDto> GetUnOfficialOfficesWithoutRetailer()
        {
            GetOffices();

            if (!_officesWithoutLinkedRetailers.sedi.Any(s => !s.isSedeUfficiale))
            {
                return _emptyOffices;
            }

            return _officesWithoutLinkedRetailers.sedi.Where(s => !s.isSedeUfficiale).ToList();
        }

        public sedeDto GetOfficeDetail(int id)
        {
            // Returns null when no office has the id.
            return GetOffices().sedi.FirstOrDefault(s => s.id == id);
        }

        /// <summary>
        /// Lower-cases city names and removes duplicates, so "Roma" and "ROMA" collapse into one
        /// "roma".
        /// </summary>
        public List<string> GetAllCities()
        {
            var cities = new List<string>();
            foreach (var sede in GetOffices().sedi)
            {
                cities.Add(sede.Comune.DenominazioneComune.ToLower());
            }
            return cities.Distinct().ToList();
        }
        /// <summary>
        /// Produces the same lower-cased distinct city names as GetAllCities.
        /// </summary>
        public List<string> GetAllLocations()
        {
            var locations = new List<string>();
            foreach (var sede in GetOffices().sedi)
            {
                locations.Add(sede.Comune.DenominazioneComune.ToLower());
            }
            return locations.Distinct().ToList();
        }
        /// <summary>
        /// Collects each office's Targa value lower-cased, without duplicates.
        /// </summary>
        public List<string> GetAllTarga()
        {
            var targa = new List<string>();
            foreach (var sede in GetOffices().sedi)
            {
                targa.Add(sede.Comune.Targa.ToLower());
            }
            return targa.Distinct().ToList();
        }

        public sedeDto GetSedePrincipale()
        {
            // Returns the first office flagged principale, or null.
            return GetOffices().sedi.Where(w => w.principale).FirstOrDefault();
        }

        public bool IsCityValid(string city)
        {
            // Both sides pass through MakeSEOCompatible before the comparison.
            return GetOffices().sedi.Any(sede => sede.Comune.DenominazioneComune.MakeSEOCompatible() == city.MakeSEOCompatible());
        }

        public bool IsFordStore()
        {
            return GetOffices().sedi.Any(sede => sede.fordStore);
        }

        /// <summary>
        /// Uses server local time and checks only principale offices and their departments whose
        /// tipo is "vendita" in any letter case. The weekday hours give a first answer, then a
        /// special-day entry for today overrides it. The search stops at the first open department.
        /// </summary>
        public bool IsDealerOpenNow()
        {
            var isOpen = false;
            var date = DateTime.Now;

            var offices = GetOffices().sedi.Where(s => s.principale).ToList();
            foreach (sedeDto office in offices)
            {
                var repartiVendita = office.reparti.Where(r => r.tipo.ToLower() == "vendita");
                foreach (repartoDto reparto in repartiVendita)
                {
                    switch (date.DayOfWeek)
                    {
                        case DayOfWeek.Monday:
                            isOpen = CheckTimeRange(reparto.orari.lunedi, date.TimeOfDay);
                            break;
                        case DayOfWeek.Tuesday:
                            isOpen = CheckTimeRange(reparto.orari.martedi, date.TimeOfDay);
                            break;
                        case DayOfWeek.Wednesday:
                            isOpen = CheckTimeRange(reparto.orari.mercoledi, date.TimeOfDay);
                            break;
                        case DayOfWeek.Thursday:
                            isOpen = CheckTimeRange(reparto.orari.giovedi, date.TimeOfDay);
                            break;
                        case DayOfWeek.Friday:
                            isOpen = CheckTimeRange(reparto.orari.venerdi, date.TimeOfDay);
                            break;
                        case DayOfWeek.Saturday:
                            isOpen = CheckTimeRange(reparto.orari.sabato, date.TimeOfDay);
                            break;
                        case DayOfWeek.Sunday:
                            isOpen = CheckTimeRange(reparto.orari.domenica, date.TimeOfDay);
                            break;
                    }
                    if (reparto.SpecialDay != null)
                    {
                        // Comparing "yyyyMMdd" strings matches on calendar date and ignores the
                        // time of day.
                        if (reparto.SpecialDay.Any(s => s.day.ToString("yyyyMMdd") == date.ToString("yyyyMMdd")))
                        {
                            var dayhours = reparto.SpecialDay.First(s => s.day.ToString("yyyyMMdd") == date.ToString("yyyyMMdd"));
                            isOpen = CheckSpecialDayTimeRange(dayhours, date.TimeOfDay);
                            // Exits the department loop; the outer check then ends the office loop
                            // as well.
                            if (isOpen)
                                break;
                        }
                    }
                    if (isOpen)
                        break;
                }
                if (isOpen)
                    break;
            }
            return isOpen;
        }

        /// <summary>
        /// A closed half-day keeps open at MaxValue and close at MinValue, so its range can never
        /// match. Bounds are inclusive: with a morning of "09:00" to "12:30", a time of 12:30
        /// counts as open. Any parse failure or missing field returns false.
        /// </summary>
        private bool CheckTimeRange(Day day, TimeSpan now)
        {
            try
            {
                if (day.mattino.closed && day.pomeriggio.closed) { return false; }
                TimeSpan morningOpenTime = TimeSpan.MaxValue;
                TimeSpan morningCloseTime = TimeSpan.MinValue;
                TimeSpan afternoonOpenTime = TimeSpan.MaxValue;
                TimeSpan afternoonCloseTime = TimeSpan.MinValue;
                if (!day.mattino.closed)
                {
                    morningOpenTime = TimeSpan.Parse(day.mattino.open, CultureInfo.InvariantCulture);
                    morningCloseTime = TimeSpan.Parse(day.mattino.close, CultureInfo.InvariantCulture);
                }
                if (!day.pomeriggio.closed)
                {
                    afternoonOpenTime = TimeSpan.Parse(day.pomeriggio.open, CultureInfo.InvariantCulture);
                    afternoonCloseTime = TimeSpan.Parse(day.pomeriggio.close, CultureInfo.InvariantCulture);
                }

                if ((now >= morningOpenTime && now <= morningCloseTime) ||
                    (now >= afternoonOpenTime && now <= afternoonCloseTime))
                {
                    return true;
                }
                return false;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Applies the same inclusive morning and afternoon logic as CheckTimeRange, but to a
        /// special-day entry.
        /// </summary>
        private bool CheckSpecialDayTimeRange(specialHoursDto day, TimeSpan now)
        {
            try
            {
                if (day.mattino.closed && day.pomeriggio.closed) { return false; }
                TimeSpan morningOpenTime = TimeSpan.MaxValue;
                TimeSpan morningCloseTime = TimeSpan.MinValue;
                TimeSpan afternoonOpenTime = TimeSpan.MaxValue;
                TimeSpan afternoonCloseTime = TimeSpan.MinValue;
                if (!day.mattino.closed)
                {
                    morningOpenTime = TimeSpan.Parse(day.mattino.open, CultureInfo.InvariantCulture);
                    morningCloseTime = TimeSpan.Parse(day.mattino.close, CultureInfo.InvariantCulture);
                }
                if (!day.pomeriggio.closed)
                {
                    afternoonOpenTime = TimeSpan.Parse(day.pomeriggio.open, CultureInfo.InvariantCulture);
                    afternoonCloseTime = TimeSpan.Parse(day.pomeriggio.close, CultureInfo.InvariantCulture);
                }

                if ((now >= morningOpenTime && now <= morningCloseTime) ||
                    (now >= afternoonOpenTime && now <= afternoonCloseTime))
                {
                    return true;
                }
                return false;
            }
            catch
            {
                return false;
            }
        }

    }
}
