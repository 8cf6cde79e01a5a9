/*
 * Fills placeholders in text with company phone numbers, the dealer name and city wording, varied
 * by tenant. ReplacePlaceHolders reads the SEO address, the city list and the company record from
 * the injected company service. It substitutes the two phone tokens for every tenant, then the
 * tenant ID picks how {city} and {citieswithoutprimary} are built.
 */
using System;
using System.Collections.Generic;
using Zalrador.Core.Services.Company;
using System.Linq;
using Zalrador.Core.Services.MultiTenancy;

namespace Zalrador.Core.Services
{
    public class BaseService
    {
        private Tenant _tenant;
        private ICompanyService _companyService;

        public BaseService(ICompanyService companyService, Tenant tenant)
        {
            _companyService = companyService;
            _tenant = tenant;
        }

        /// <summary>
        /// Each call queries the company service afresh. The city list needs at least one entry
        /// wherever a branch calls First, which throws on an empty list.
        /// </summary>
        public string ReplacePlaceHolders(string data)
        {
            string city = _companyService.GetSeoAddress();
            List<string> cities = _companyService.GetAllCities();
            string telVendita = _companyService.GetCompany().telVendita;
            string telAssistenza = _companyService.GetCompany().telAssistenza;
            // Default source for {city}: the first two cities, or the single one; several branches
            // below replace it.
            List<string> citiesCopy = ((cities.Count > 1) ? cities.Take(2).ToList() : cities.Take(1).ToList());
            List<string> citiesWithoutPrimary = cities.Clone();
            // Removes the first entry equal to the title-cased primary city; if no entry matches,
            // every city stays in the list.
            citiesWithoutPrimary.Remove(city.ToTitleCase());

            // The phone tokens are replaced before the switch, so every tenant branch returns text
            // with them filled.
            data = data
                .Replace("{telVendita}", telVendita)
                .Replace("{telAssistenza}", telAssistenza);

            switch (_tenant.ID)
            {
                case "20114":
                    return data
                        .Replace("{dealername}", _tenant.Name)
                        .Replace("{citylink}", city.ToLower())
                        .Replace("{city}", "Pordenone, Udine, Trieste e Gorizia")
                        .Replace("{citieswithoutprimary}", "Pordenone, Trieste e Gorizia");

                case "20151":
                case "20108":
                case "20155":
                case "20137":
                    // For these tenants {city} lists every city rather than only the first two.
                    citiesCopy = cities.Count > 1 ? cities.ToList() : cities.Take(1).ToList();

                    return data
                        .Replace("{dealername}", _tenant.Name)
                        .Replace("{citylink}", city.ToLower())
                        .Replace("{city}", citiesCopy.Count() > 1 ? citiesCopy.JoinConversational(", ", " e ") : citiesCopy.First())
                        .Replace("{citieswithoutprimary}", string.Join(" e ", citiesWithoutPrimary));

                case "20184":
                case "20142":
                case "20128":
                    // Puts the primary city first, so with cities [A, B] and primary P, {city} is
                    // built from [P, A, B]. citiesWithoutPrimary was already built from the list
                    // before this insert.
                    cities.Insert(0, city.ToTitleCase());
                    citiesCopy = cities.Count > 1 ? cities.ToList() : cities.Take(1).ToList();
                    return data
                        .Replace("{dealername}", _tenant.Name)
                        .Replace("{citylink}", city.ToLower())
                        .Replace("{city}", citiesCopy.Count() > 1 ? citiesCopy.JoinConversational(", ", " e ") : citiesCopy.First())
                        .Replace("{citieswithoutprimary}", string.Join(" e ", citiesWithoutPrimary));

                case "20125":
                    // Takes up to three cities for {city}.
                    citiesCopy = cities.Count > 1 ? cities.Take(3).ToList() : cities.Take(1).ToList();
                    return data
                        .Replace("{dealername}", _tenant.Name)
                        .Replace("{citylink}", city.ToLower())
                        .Replace("{city}", citiesCopy.Count() > 1 ? citiesCopy.JoinConversational(", ", " e ") : citiesCopy.First())
                        .Replace("{citieswithoutprimary}", string.Join(" e ", citiesWithoutPrimary));

                // {city} shows only the title-cased primary city, whatever the city list holds.
                case "20175":
                    return data
                        .Replace("{dealername}", _tenant.Name)
                        .Replace("{citylink}", city.ToLower())
                        .Replace("{city}", city.ToTitleCase())
                        .Replace("{citieswithoutprimary}", string.Join(" e ", citiesWithoutPrimary));

                // citiesCopy holds at most two cities here, so [A, B, C] gives "A e B", while a
                // one-city list gives just that city.
                default:
                    return data
                        .Replace("{dealername}", _tenant.Name)
                        .Replace("{citylink}", city.ToLower())
                        .Replace("{city}", citiesCopy.Count() > 1 ? string.Join(" e ", citiesCopy) : citiesCopy.First())
                        .Replace("{citieswithoutprimary}", string.Join(" e ", citiesWithoutPrimary));
            }                               
        }
    }
}
