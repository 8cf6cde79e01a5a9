/*
 * Configuration model for many tenants: an options object holds a collection of tenants. Each
 * tenant describes a site by its ids, hostnames, area, tracking, payment, chat and privacy
 * settings, plus a retailer block of display switches. The retailer's description setter replaces
 * null or empty input with a fixed default, so after any assignment the getter returns non-empty
 * text.
 */
using System;
using System.Collections.ObjectModel;

namespace Zalrador.Core.Services.MultiTenancy
{
    public class MultitenancyOptions
    {
        public Collection<Tenant> Tenants { get; set; }
    }

    public class Tenant
    {
        public string ID { get; set; }
        public string GropedID { get; set; }
        public string IdFord { get; set; }
        public string GTMID { get; set; }
        public string GTMGA4ID { get; set; }
        public string GADSID { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// An array, so a single tenant can list several hostnames.
        /// </summary>
        public string[] Hostnames { get; set; }
        public string UrlProvinceSegmentOld { get; set; }
        public string UrlProvinceSegment { get; set; }
        public string[] Provinces { get; set; }
        public string[] Cities { get; set; }
        public string Region { get; set; }
        public bool Enabled { get; set; }
        public bool StripeEnabled { get; set; }
        public string StripePublicKey { get; set; }
        public string StripePrivateKey { get; set; }
        /// <summary>
        /// Nullable, so an unset amount stays null rather than reading as zero.
        /// </summary>
        public long? StripeTxAmount { get; set; }
        public string StripeWebHookUrl { get; set; }
        public bool ChatEnabled { get; set; }
        public string ChatCustomerID { get; set; }
        public string ChatCustomerGroupID { get; set; }
        public string LMSID { get; set; }
        public string GDPRPrivacyID { get; set; }
        public string GDPRCookieID { get; set; }
        public Retailer Retailer { get; set; }
        public string SiteType { get; set; }
        public bool HasVICEnabled { get; set; }
        public string FacebookPixelID { get; set; }
    }

    public class Retailer
    {
        /// <summary>
        /// Stays null until Description is first assigned, because the default is applied only in
        /// the setter.
        /// </summary>
        private string _description;

        public bool HasParent { get; set; }
        public string ParentID { get; set; }
        public string ParentIdFord { get; set; }
        public bool RouteLeadsGeneration { get; set; }
        public bool ShowParentNewVehiclesStock { get; set; }
        public bool ShowNewVehiclesStock { get; set; }
        public bool ShowVehiclesCarline { get; set; }
        public bool ShowVICCarline { get; set; }
        public bool ShowParentOffices { get; set; }
        public bool ShowRetailerOfficesInParentContainer { get; set; }
        public string Description
        {
            get { return _description; }
            // For example, setting null or "" stores "Rivenditore autorizzato", while any other
            // string is kept exactly as given.
            set
            { _description = String.IsNullOrEmpty(value) ? "Rivenditore autorizzato" : value; }
        }
    }
}
