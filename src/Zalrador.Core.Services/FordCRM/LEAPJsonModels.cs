/*
 * Plain data classes for a LEAP lead and the campaign record kept in its comments, shaped to match
 * the JSON the LEAP API uses. None of them has logic, constructors or set defaults. Every field
 * therefore starts at the language default until the caller or a JSON reader fills it: strings and
 * lists start null, bools false, DateTime values DateTime.MinValue and the nullable ints null.
 */
using System;
using System.Collections.Generic;

namespace Zalrador.Core.Services.FordCRM
{
    // The parts of a LEAP lead (LEAPLead) as the LEAP API takes them in JSON.
    public class Leadsource
    {
        public string SourceCode { get; set; }
        public string SourceLeadDeliveryFlag { get; set; }
        /// <summary>
        /// DateTime is not nullable here, so an unset or absent date stays DateTime.MinValue rather
        /// than null and is written out as that date.
        /// </summary>
        public DateTime SourceCreateDate { get; set; }
        public DateTime SourceLastUpdate { get; set; }
        public DateTime SourceLeadDeliveredDate { get; set; }
        public string DealerCountryCode { get; set; }
        public string ConsumerRequest { get; set; }
        public string CampaignCode { get; set; }
        public string SourceLeadId { get; set; }
        public string DealerCode { get; set; }
        public string TouchpointCode { get; set; }
        public string SourceDescription { get; set; }
    }

    public class Customerinfo
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string PreferredLanguage { get; set; }
        public string CountryCode { get; set; }
    }

    public class Customerleadinfo
    {
        public string Comments { get; set; }
        public string CustType { get; set; }
        public string CampaignName { get; set; }
    }

    public class Customercontacts
    {
        /// <summary>
        /// The list starts null, so code that adds contacts must create it first.
        /// </summary>
        public List<Customercontactinfo> CustomerContactInfo { get; set; }
    }

    public class Customercontactinfo
    {
        /// <summary>
        /// An unset permission reads as false, the same as an explicit refusal.
        /// </summary>
        public bool DevicePermission { get; set; }
        public string DeviceType { get; set; }
        public string DeviceValue { get; set; }
        public string DeviceTypeDescriptor { get; set; }
    }

    public class VOI
    {
        public string VoiMake { get; set; }
        public string VoiModel { get; set; }
        public string VoiEngine { get; set; }
        public string VoiBodyStyle { get; set; }
        public string VoiNewOrUsed { get; set; }
        public string VoiRegistration { get; set; }
        /// <summary>
        /// The money fields are int? so an absent amount stays null and can be told apart from a
        /// real 0.
        /// </summary>
        public int? VoiAdvertisedPrice { get; set; }
        public int? VoiTotalSavings { get; set; }
        public int? VoiTotalPrice { get; set; }
        public string VoiConfigURL { get; set; }
        public string VoiDealerStockId { get; set; }
        public string VoiFinanceMethod { get; set; }
        public int? VoiEstTotSpend { get; set; }
        public int? VoiEstMnthSpend { get; set; }
        public int? VoiDownpayment { get; set; }
        public string VoiCurrency { get; set; }
        public string VoiVIN { get; set; }
        public string VoiTransmission { get; set; }
        public string VoiExteriorColour { get; set; }
        public string VoiInteriorTrim { get; set; }
        public string VoiFuelType { get; set; }
    }

    /// <summary>
    /// With no properties, this class serializes as an empty JSON object.
    /// </summary>
    public class SourceAdditionalData
    {
    }

    /// <summary>
    /// The campaign data that a LEAP lead carries as JSON in its comments.
    /// </summary>
    public class CustomCampaignInfo
    {
        public string CS { get; set; }
        public string CSCHID { get; set; }
        /// <summary>
        /// The int fields of this class are not nullable, so any of them missing from the JSON
        /// reads as 0, while missing string fields stay null.
        /// </summary>
        public int SCID { get; set; }
        public string URL { get; set; }
        public int PM { get; set; }
        public int PS { get; set; }
        public int PMD { get; set; }
        public int PSD { get; set; }
        public int PMK { get; set; }
        public int PP { get; set; }
        public int PE { get; set; }
        public int PD { get; set; }
        public int PPD { get; set; }
        public int PED { get; set; }
        public string GCID { get; set; }
        public string UTCS { get; set; }
        public string UTCM { get; set; }
        public string UTCCA { get; set; }
        public string UTCT { get; set; }
        public string UTCCO { get; set; }
        public string PrC { get; set; }
        public string PrD { get; set; }
        public string PrO { get; set; }
        public string VPA { get; set; }
        public string VPB { get; set; }
        public string VPK { get; set; }
        public string VPM { get; set; }
    }
}
