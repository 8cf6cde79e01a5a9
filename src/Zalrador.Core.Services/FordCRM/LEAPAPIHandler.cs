/*
 * Converts a submitted web form lead into a LEAPLead object and posts it as JSON to a configured
 * REST endpoint with a bearer token. MapFormLeadToLeapLead parses the lead's JSON content and
 * picks campaign codes from the form category through MapCampaigns. It builds a length-limited
 * comments string around a JSON block from PrepareJSONForCommentsInternalData_V2, adds contacts,
 * and fills vehicle fields from the vehicle service when a vehicle id is present. SendLead is
 * called separately with the mapped object: it gets a token first and reports the outcome as a
 * LEAPAPISendResult, rethrowing only unexpected exceptions. The injected services and options are
 * assigned once in the constructor and only read afterwards.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using RestSharp;
using Zalrador.Core.Data.Models;
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using Zalrador.Core.Services.Utils;
using Zalrador.Core.Services.FordCRM;
using Zalrador.Core.Services.Vehicles;
using Microsoft.AspNetCore.Routing;
using Microsoft.AspNetCore.Mvc;
using Zalrador.Core.Services.Company;

namespace Zalrador.Core.Services.FordCRM
{
    /// <summary>
    /// Implements ILEAPFormLeadIntegrationService in two independent steps, mapping then sending,
    /// so a caller can inspect or store the mapped LEAPLead before calling SendLead.
    /// </summary>
    public class LEAPAPIHandler : ILEAPFormLeadIntegrationService
    {

        ILogger<LEAPAPIHandler> _logger;
        IVehicleServiceMinimalVersion _vehicleService;
        IUrlHelper _urlHelper;
        ICompanyService _companyService;
        /// <summary>
        /// Read only by SendLead: LeapLeadUrl is the POST target, and the whole object is handed to
        /// LEAPOAuth2 to obtain the access token.
        /// </summary>
        LeadIntegrationServiceOptions _options;

        /// <summary>
        /// The options argument may be omitted; the vehicle service and logger are always required
        /// because mapping and sending call them without null checks.
        /// </summary>
        public LEAPAPIHandler(IVehicleServiceMinimalVersion vehicleService,
            ILogger<LEAPAPIHandler> logger, IOptions<LeadIntegrationServiceOptions> options = null)
        {
            _vehicleService = vehicleService;
            _logger = logger;
            // When no options are supplied, a default-constructed LeadIntegrationServiceOptions is
            // used, so SendLead then posts to whatever default LeapLeadUrl that type carries.
            _options = options?.Value ?? new LeadIntegrationServiceOptions();
        }
        /// <summary>
        /// Builds the outbound lead in a fixed order: parse content, resolve campaign, clean URLs,
        /// fill source and customer fields, size the comments, add contacts, then add
        /// vehicle-of-interest data. The clean referrer must exist before the comments JSON is
        /// built because that JSON embeds it. A failed vehicle lookup is logged and the lead is
        /// still returned, without vehicle data.
        /// </summary>
        public LEAPLead MapFormLeadToLeapLead(FormLead formLead)
        {
            LEAPLead result = new LEAPLead();

            // ContentData holds the lead's form fields as a JSON string; every later field read
            // (nome, email, note, privacy flags, campaign_parameters) comes from this parsed
            // object.
            FormLeadContentData ContentData = FormLeadContentData.BuildFromJson(formLead.ContentData);
            
            // The numeric category id is cast straight to the enum, so an id with no matching case
            // in MapCampaigns gets the generic contact campaign from its default branch.
            FormLeadFordCampaigns fordCampaign = MapCampaigns((FormLeadCategory)(formLead.CategoryID));

            // Tracking parameters are stripped from the referrer here, before
            // PrepareJSONForCommentsInternalData_V2 runs. As a result, the URL inside the comments
            // JSON and VoiConfigURL are both clean, while the tracking values reach the JSON
            // separately through campaign_parameters.
            ContentData.url_referrer = UrlUtility.RemoveQueryParameters(ContentData.url_referrer, new string[] 
            { "gclid", "utm_source", "utm_medium", "utm_campaign", "utm_term", "utm_content", "_gl", "gbraid" });

            // The same parameter list is stripped from the form page URL, which is placed between
            // the note and the JSON in the comments text.
            string leadUrl = UrlUtility.RemoveQueryParameters(formLead.Url, new string[]
            { "gclid", "utm_source", "utm_medium", "utm_campaign", "utm_term", "utm_content", "_gl", "gbraid" });

            result.LeadSource.SourceCode = "832"; 

            result.LeadSource.SourceLeadDeliveryFlag = "";
            // The three timestamps come from three separate clock reads converted to UTC, so they
            // can differ by a few ticks.
            result.LeadSource.SourceCreateDate = DateTime.Now.ToUniversalTime();
            result.LeadSource.SourceLastUpdate = DateTime.Now.ToUniversalTime();
            result.LeadSource.SourceLeadDeliveredDate = DateTime.Now.ToUniversalTime();
            result.LeadSource.DealerCountryCode = "ITA";///senza questa riga non v inviato!!
            // Test-drive campaign ids select "TDR" and every other id selects "SL1". For example,
            // TestDriveNuovo maps to id "65" and gives "TDR", while PreventivoNuovo maps to "67"
            // and gives "SL1".
            result.LeadSource.ConsumerRequest = fordCampaign.IDCampaign == "65" || fordCampaign.IDCampaign == "66" || fordCampaign.IDCampaign == "2417" || fordCampaign.IDCampaign == "2489" ? "TDR" : "SL1";///senza questa riga non v inviato!!

            // Every branch of MapCampaigns sets IDLeap, so the fixed fallback code applies only if
            // a branch is added without one.
            result.LeadSource.CampaignCode = !string.IsNullOrEmpty(fordCampaign.IDLeap) ? fordCampaign.IDLeap : "ITADWS0001";

            result.LeadSource.SourceLeadId = "";
            result.LeadSource.DealerCode = formLead.IDDealer.ToString();
            result.LeadSource.TouchpointCode = "XIN";
            result.LeadSource.SourceDescription = fordCampaign.Subject;
            // First and last names are cut to 30 and 35 characters; TruncateAbsolute is called on
            // the raw values without a null check.
            result.CustomerInfo.FirstName = ContentData.nome.TruncateAbsolute(30);///senza questa riga non v inviato!!
            result.CustomerInfo.LastName = ContentData.cognome.TruncateAbsolute(35);///senza questa riga non v inviato!!
            result.CustomerInfo.PreferredLanguage = "it-IT";///senza questa riga non v inviato!!
            result.CustomerInfo.CountryCode = "ITA";///senza questa riga non v inviato!!
            // If building the JSON fails, customJSON is the empty string, and the budget below is
            // then computed with a JSON length of zero.
            string customJSON = PrepareJSONForCommentsInternalData_V2(ContentData, fordCampaign);
            // The note gets whatever is left of 650 characters after the JSON and the URL with its
            // two surrounding newlines. Example with a two-character newline: JSON of 300
            // characters and URL of 80 characters give 650 - 300 - (2 + 80 + 2) = 266 characters
            // for the note.
            int charsAvailableForComments = 650 - customJSON.Length - (Environment.NewLine + leadUrl + Environment.NewLine).Length;

            // With a positive budget the final text is note, newline, URL, newline, JSON, and its
            // total length stays within 650.
            if (charsAvailableForComments > 0)
            {
                // The shortened note is written back into ContentData.note, so any later read of
                // the note in this method sees the truncated text.
                ContentData.note = !string.IsNullOrEmpty(ContentData.note) ? ContentData.note.TruncateAbsolute(charsAvailableForComments) : string.Empty;
                result.CustomerLeadInfo.Comments = ContentData.note + Environment.NewLine + leadUrl + Environment.NewLine + customJSON;
            }
            else
            {
                // A budget of zero or less means the JSON and URL alone reach 650 characters. The
                // URL and note are then dropped, and a JSON shorter than 800 characters is sent on
                // its own.
                if( customJSON.Length < 800 ) {///custom json valorizzato
                    result.CustomerLeadInfo.Comments = customJSON ?? "";
                    
                }
                else
                {
                    // A JSON of 800 characters or more is discarded entirely and only the note,
                    // cut to 800 characters, is sent.
                    result.CustomerLeadInfo.Comments = ContentData.note.TruncateAbsolute(800) ?? "";
                }
            }
            result.CustomerLeadInfo.CustType = "I";  ///senza questa riga non v inviato!!
            // The campaign subject is preferred as campaign name; when it is empty, the campaign
            // code chosen above is used instead.
            result.CustomerLeadInfo.CampaignName = !string.IsNullOrEmpty(fordCampaign.Subject) ? fordCampaign.Subject : result.LeadSource.CampaignCode;

            // An email contact is added only for a non-blank address, and the address is cut to 66
            // characters.
            if (!string.IsNullOrWhiteSpace(ContentData.email))
            {
                result.CustomerContacts.CustomerContactInfo.Add(new Customercontactinfo()
                {
                    DevicePermission = true,
                    DeviceType = "14", //email
                    DeviceValue = ContentData.email.TruncateAbsolute(66),
                    DeviceTypeDescriptor = "Email"

                });
            }
            if( !string.IsNullOrWhiteSpace(ContentData.telefono))
            {
                bool isCellPhone;
                // PhoneNumberE164 returns null for a number it cannot convert, and in that case no
                // phone contact is added. Otherwise isCellPhone chooses between the mobile code
                // "42" and the home code "20".
                string convertedPhone = PhoneUtils.PhoneNumberE164(ContentData.telefono, out isCellPhone);
                if (convertedPhone != null)
                {
                    result.CustomerContacts.CustomerContactInfo.Add(new Customercontactinfo()
                    {
                        DevicePermission = true,
                        DeviceType = isCellPhone ? "42" : "20", //cellulare oppure casa
                        DeviceValue = convertedPhone,
                        DeviceTypeDescriptor = isCellPhone ? "Mobile": "Home Telephone"

                    });
                }
            }
           
            // A vehicle id takes priority; the free-text model of interest is used only when no
            // vehicle id was submitted.
            if (!string.IsNullOrEmpty(ContentData.vehicleuid))
            {

                // Any failure here, including Convert.ToInt64 on a non-numeric id, is logged and
                // swallowed. VOI fields assigned before the failure stay set, and the lead is
                // returned as built so far.
                try
                {
                    // The lookup is scoped to the lead's dealer, so an id belonging to another
                    // dealer can come back null.
                    Vehicle vehicle = _vehicleService.GetVehicle(Convert.ToInt64(ContentData.vehicleuid), formLead.IDDealer);

                    // A null vehicle leaves every VOI field at its default.
                    if (vehicle != null)
                    {
                        var vehicleConfigURL = ContentData.url_referrer ?? "";

                        // The price starts at 0 and stays 0 when the needed price field is
                        // missing. For "nuova" it is retail plus optional minus both discounts,
                        // e.g. 30000 + 1500 - 2000 - 500 = 29000. For any other usage code it is
                        // SalePrice.
                        double? retailPrice = 0;
                        if (vehicle.MacroUsageCode == "nuova")
                        {
                            if (vehicle.RetailPrice.HasValue)
                            {
                                retailPrice = vehicle.RetailPrice.Value;
                                retailPrice = vehicle.OptionalPrice.HasValue ? retailPrice + vehicle.OptionalPrice.Value : retailPrice;
                                retailPrice = vehicle.RetailPricePrimaryDiscount.HasValue ? retailPrice - vehicle.RetailPricePrimaryDiscount.Value : retailPrice;
                                retailPrice = vehicle.RetailPriceSecondaryDiscount.HasValue ? retailPrice - vehicle.RetailPriceSecondaryDiscount.Value : retailPrice;
                            }
                        }
                        else
                        {
                            retailPrice = vehicle.SalePrice.HasValue ? vehicle.SalePrice.Value : 0;
                        }
                        
                        result.VOI.VoiMake = vehicle.Brand.TruncateAbsolute(20);///senza questa riga non v inviato!!
                        result.VOI.VoiModel = vehicle.Model.TruncateAbsolute(20);///senza questa riga non v inviato!!
                        // VoiEngine is the version in lower case with the model name removed,
                        // trimmed and cut to 20 characters. For example, version "Alpha 1.5 Turbo"
                        // with model "Alpha" becomes "1.5 turbo".
                        result.VOI.VoiEngine = !string.IsNullOrEmpty(vehicle.Version) ?  vehicle.Version.ToLower().Replace(vehicle.Model.ToLower(), "").Trim().TruncateAbsolute(20) : "";
                        result.VOI.VoiBodyStyle = !string.IsNullOrEmpty(vehicle.BodyStyle) ? vehicle.BodyStyle.TruncateAbsolute(20) : ""; ///senza questa riga non v inviato!!
                        // "nuova" gives "N", any other non-empty usage code gives "U", and an
                        // empty code gives an empty string.
                        result.VOI.VoiNewOrUsed = !string.IsNullOrEmpty(vehicle.MacroUsageCode) ? vehicle.MacroUsageCode == "nuova" ? "N" : "U" : ""; ///senza questa riga non v inviato!!
                        result.VOI.VoiRegistration = "";//hard-coded on sf side///senza questa riga non v inviato!!
                        // The cast to int drops the decimals, so a computed price of 29000.75 is
                        // sent as 29000.
                        result.VOI.VoiAdvertisedPrice = (int)(retailPrice.Value); ///senza questa riga non v inviato!!
                        result.VOI.VoiTotalSavings = null;//hard-coded on sf side///senza questa riga non v inviato!!
                        result.VOI.VoiTotalPrice = null;//hard-coded on sf side///senza questa riga non v inviato!!
                        // The config URL is the cleaned referrer, or an empty string when there is
                        // none, cut to 400 characters.
                        result.VOI.VoiConfigURL = vehicleConfigURL.TruncateAbsolute(400);///senza questa riga non v inviato!!
                        result.VOI.VoiDealerStockId = null;
                        result.VOI.VoiFinanceMethod = null;
                        result.VOI.VoiEstTotSpend = default(int?);
                        result.VOI.VoiEstMnthSpend = default(int?);
                        result.VOI.VoiDownpayment = default(int?);
                        result.VOI.VoiCurrency = "EUR";///senza questa riga non v inviato!!
                        // The chassis id is cut to 17 characters, the usual length of a vehicle
                        // identification number.
                        result.VOI.VoiVIN = !string.IsNullOrEmpty(vehicle.ChassisID) ? vehicle.ChassisID.TruncateAbsolute(17) : "";
                        result.VOI.VoiTransmission = !string.IsNullOrEmpty(vehicle.Transmission) ? vehicle.Transmission.TruncateAbsolute(20) : "";
                        result.VOI.VoiExteriorColour = !string.IsNullOrEmpty(vehicle.Colour) ? vehicle.Colour.TruncateAbsolute(20) : "";
                        result.VOI.VoiInteriorTrim = !string.IsNullOrEmpty(vehicle.InteriorsColour) ? vehicle.InteriorsColour.TruncateAbsolute(20) : "";
                        // MapFuelType returns null for an empty fuel code, so the fuel type can be
                        // left unset.
                        result.VOI.VoiFuelType = MapFuelType(vehicle.FuelCode);
                    }
                }
                catch(Exception ex)
                {
                    // The log entry contains the raw content JSON, so the submitted form fields
                    // can be traced from the log.
                    _logger.LogError(ex, $"Error retrieving vehicle from LEAP lead {formLead.ID} - Dealer {formLead.IDDealer} - ContentData {formLead.ContentData}");
                }
            }
            else if(!string.IsNullOrEmpty(ContentData.modello_interesse))
            {

                // Without a vehicle id, only make and model are filled: the make is a fixed value
                // and the model is the visitor's free text cut to 20 characters.
                result.VOI.VoiMake = "Ford";///senza questa riga non v inviato!!
                result.VOI.VoiModel = ContentData.modello_interesse.TruncateAbsolute(20);///senza questa riga non v inviato!!
            }

            return result;
        }

        
        /// <summary>
        /// Serializes campaign, consent, tracking, contact-preference and owned-vehicle data into a
        /// one-element JSON array string that MapFormLeadToLeapLead appends to the comments. Unlike
        /// V1, it applies no length limit; the caller sizes the note around whatever this returns.
        /// Any exception, such as a non-numeric IDCampaign in int.Parse or a null
        /// campaign_parameters, is logged and turns the result into an empty string.
        /// </summary>
        private string PrepareJSONForCommentsInternalData_V2(FormLeadContentData ContentData, FormLeadFordCampaigns fordCampaign)
        {
            var result = "";
            try
            {

                CustomCampaignInfo campaignInfo = new CustomCampaignInfo()
                {
                    CS = fordCampaign.Subject,
                    CSCHID = "W02",//stable value for all dealer
                    SCID = int.Parse(fordCampaign.IDCampaign),
                    URL = ContentData.url_referrer
                };
                // These four flags are always sent as 0, whatever the form contains.
                campaignInfo.PM = campaignInfo.PS = campaignInfo.PMD = campaignInfo.PSD = 0;
                if (!string.IsNullOrEmpty(ContentData.privacy_mail))
                {
                    // Consent counts only for the exact lowercase "si": "si" gives 1, while "no",
                    // "Si" or any other text gives 0. The same value is copied into PP and PE.
                    campaignInfo.PMK = ContentData.privacy_mail == "si" ? 1 : 0;
                    campaignInfo.PP = campaignInfo.PE = campaignInfo.PMK;
                }
                else
                {
                    campaignInfo.PP = campaignInfo.PE = campaignInfo.PMK = 0;
                }

                if (!string.IsNullOrEmpty(ContentData.privacy_telefono))
                {
                    // The phone consent follows the same rule, and its value is mirrored into PPD
                    // and PED.
                    campaignInfo.PD = ContentData.privacy_telefono == "si" ? 1 : 0;
                    campaignInfo.PPD = campaignInfo.PED = campaignInfo.PD;
                }
                else
                {
                    campaignInfo.PPD = campaignInfo.PED = campaignInfo.PD = 0;
                }

                // Tracking values come from campaign_parameters rather than the referrer URL,
                // which had these parameters removed before this method ran. Only keys that are
                // present are copied.
                if (ContentData.campaign_parameters.ContainsKey("gclid"))
                {
                    campaignInfo.GCID = ContentData.campaign_parameters["gclid"];
                }
                if (ContentData.campaign_parameters.ContainsKey("utm_source"))
                {
                    campaignInfo.UTCS = ContentData.campaign_parameters["utm_source"];
                }
                if (ContentData.campaign_parameters.ContainsKey("utm_medium"))
                {
                    campaignInfo.UTCM = ContentData.campaign_parameters["utm_medium"];
                }
                if (ContentData.campaign_parameters.ContainsKey("utm_campaign"))
                {
                    campaignInfo.UTCCA = ContentData.campaign_parameters["utm_campaign"];
                }
                if (ContentData.campaign_parameters.ContainsKey("utm_term"))
                {
                    campaignInfo.UTCT = ContentData.campaign_parameters["utm_term"];
                }
                if (ContentData.campaign_parameters.ContainsKey("utm_content"))
                {
                    campaignInfo.UTCCO = ContentData.campaign_parameters["utm_content"];
                }
                // Contact preferences and owned-vehicle fields are copied only when non-empty, so
                // absent answers keep the CustomCampaignInfo defaults.
                if (!string.IsNullOrEmpty(ContentData.preferenza_contatto))
                {
                    campaignInfo.PrC = ContentData.preferenza_contatto;
                }
                if (!string.IsNullOrEmpty(ContentData.preferenza_data))
                {
                    campaignInfo.PrD = ContentData.preferenza_data;
                }
                if (!string.IsNullOrEmpty(ContentData.preferenza_orario))
                {
                    campaignInfo.PrO = ContentData.preferenza_orario;
                }
                if (!string.IsNullOrEmpty(ContentData.veicolo_posseduto_anno))
                {
                    campaignInfo.VPA = ContentData.veicolo_posseduto_anno;
                }
                if (!string.IsNullOrEmpty(ContentData.veicolo_posseduto_brand))
                {
                    campaignInfo.VPB = ContentData.veicolo_posseduto_brand;
                }
                if (!string.IsNullOrEmpty(ContentData.veicolo_posseduto_km))
                {
                    campaignInfo.VPK = ContentData.veicolo_posseduto_km;
                }
                if (!string.IsNullOrEmpty(ContentData.veicolo_posseduto_modello))
                {
                    campaignInfo.VPM = ContentData.veicolo_posseduto_modello;                    
                }
                // The object is wrapped in square brackets, so the comments carry a JSON array
                // with a single element.
                result = "[" + JsonConvert.SerializeObject(campaignInfo) + "]";
            }
            catch (Exception ex)
            {
                // Only the message and stack trace are logged; returning an empty string lets
                // mapping continue without the JSON block.
                _logger.LogError("LEAP err on PrepareJSONForCommentsInternalData_V2 - {0} - Tracing: {1}", ex.Message, ex.StackTrace);
                result = string.Empty;
            }
            return result;
        }

        /// <summary>
        /// Builds the same JSON as V2 but in stages that must fit a budget: base campaign data,
        /// then consent, then tracking, then contact preferences, then owned vehicle. After each
        /// stage it re-serializes, keeps the new text only if it is strictly shorter than the
        /// budget, and stops at the first stage that does not fit. If even the base stage does not
        /// fit, it returns an empty string.
        /// </summary>
        private string PrepareJSONForCommentsInternalData_V1(int charsAvailableForComments, FormLeadContentData ContentData, FormLeadFordCampaigns fordCampaign, string urlToEmbed)
        {

            // The budget is recomputed here from 1000 minus the URL wrapped in two newlines,
            // replacing the value passed in. Example with a two-character newline and a
            // 60-character URL: 1000 - 64 = 936.
            charsAvailableForComments = 1000 - (Environment.NewLine + urlToEmbed + Environment.NewLine).Length;
            if (!string.IsNullOrEmpty(ContentData.note) && ContentData.note.Length > 150)
            {
                // The note is shortened to 150 characters on the shared ContentData object, so the
                // caller sees the shortened note afterwards.
                ContentData.note = ContentData.note.TruncateAbsolute(150);
            }
            // The note's length is taken from the JSON budget; continuing the example, a
            // 150-character note leaves 936 - 150 = 786 characters for the JSON.
            int charsAvailableForCampaignInfo = !string.IsNullOrEmpty(ContentData.note) ? charsAvailableForComments - ContentData.note.Length : charsAvailableForComments;

            var result = "";

            CustomCampaignInfo campaignInfo = new CustomCampaignInfo()
            {
                CS = fordCampaign.Subject,
                CSCHID = "W02",//stable value for all dealer
                SCID = int.Parse(fordCampaign.IDCampaign),
                URL = ContentData.url_referrer
            };
            campaignInfo.PM = campaignInfo.PS = campaignInfo.PMD = campaignInfo.PSD = 0;
            var campaignJsonInfo = "[" + JsonConvert.SerializeObject(campaignInfo) + "]";
            // The strict comparison means a JSON exactly as long as the budget is rejected.
            if (campaignJsonInfo.Length < charsAvailableForCampaignInfo)
            {
                // result always holds the last stage that fitted, because each later stage
                // overwrites it only after passing its own length check.
                result = campaignJsonInfo;
                if (!string.IsNullOrEmpty(ContentData.privacy_mail))
                {
                    campaignInfo.PMK = ContentData.privacy_mail == "si" ? 1 : 0;
                    campaignInfo.PP = campaignInfo.PE = campaignInfo.PMK;
                }
                else
                {
                    campaignInfo.PP = campaignInfo.PE = campaignInfo.PMK = 0;
                }

                if (!string.IsNullOrEmpty(ContentData.privacy_telefono))
                {
                    campaignInfo.PD = ContentData.privacy_telefono == "si" ? 1 : 0;
                    campaignInfo.PPD = campaignInfo.PED = campaignInfo.PD;

                }
                else
                {
                    campaignInfo.PPD = campaignInfo.PED = campaignInfo.PD = 0;
                }
                campaignJsonInfo = "[" + JsonConvert.SerializeObject(campaignInfo) + "]";
                // Checks the stage with consent flags; if it is too long, the base campaign JSON
                // kept above is returned.
                if (campaignJsonInfo.Length < charsAvailableForCampaignInfo)
                {
                    result = campaignJsonInfo;

                    if (ContentData.campaign_parameters.ContainsKey("gclid"))
                    {
                        campaignInfo.GCID = ContentData.campaign_parameters["gclid"];
                    }
                    if (ContentData.campaign_parameters.ContainsKey("utm_source"))
                    {
                        campaignInfo.UTCS = ContentData.campaign_parameters["utm_source"];
                    }
                    if (ContentData.campaign_parameters.ContainsKey("utm_medium"))
                    {
                        campaignInfo.UTCM = ContentData.campaign_parameters["utm_medium"];
                    }
                    if (ContentData.campaign_parameters.ContainsKey("utm_campaign"))
                    {
                        campaignInfo.UTCCA = ContentData.campaign_parameters["utm_campaign"];
                    }
                    if (ContentData.campaign_parameters.ContainsKey("utm_term"))
                    {
                        campaignInfo.UTCT = ContentData.campaign_parameters["utm_term"];
                    }
                    if (ContentData.campaign_parameters.ContainsKey("utm_content"))
                    {
                        campaignInfo.UTCCO = ContentData.campaign_parameters["utm_content"];
                    }
                    campaignJsonInfo = "[" + JsonConvert.SerializeObject(campaignInfo) + "]";
                    // Checks the stage with tracking parameters; if it is too long, the version
                    // with consent flags is returned.
                    if (campaignJsonInfo.Length < charsAvailableForCampaignInfo)
                    {
                        result = campaignJsonInfo;
                        
                        if (!string.IsNullOrEmpty(ContentData.preferenza_contatto))
                        {
                            campaignInfo.PrC = ContentData.preferenza_contatto;
                        }
                        if (!string.IsNullOrEmpty(ContentData.preferenza_data))
                        {
                            campaignInfo.PrD = ContentData.preferenza_data;
                        }
                        if (!string.IsNullOrEmpty(ContentData.preferenza_orario))
                        {
                            campaignInfo.PrO = ContentData.preferenza_orario;
                        }
                        campaignJsonInfo = "[" + JsonConvert.SerializeObject(campaignInfo) + "]";
                        // Checks the stage with contact preferences; if it is too long, the
                        // version with tracking parameters is returned.
                        if (campaignJsonInfo.Length < charsAvailableForCampaignInfo)
                        {
                            result = campaignJsonInfo;
                            if (!string.IsNullOrEmpty(ContentData.veicolo_posseduto_anno))
                            {
                                campaignInfo.VPA = ContentData.veicolo_posseduto_anno;
                            }
                            if (!string.IsNullOrEmpty(ContentData.veicolo_posseduto_brand))
                            {
                                campaignInfo.VPB = ContentData.veicolo_posseduto_brand;
                            }
                            if (!string.IsNullOrEmpty(ContentData.veicolo_posseduto_km))
                            {
                                campaignInfo.VPK = ContentData.veicolo_posseduto_km;
                            }
                            if (!string.IsNullOrEmpty(ContentData.veicolo_posseduto_modello))
                            {
                                campaignInfo.VPM = ContentData.veicolo_posseduto_modello;
                            }
                            campaignJsonInfo = "[" + JsonConvert.SerializeObject(campaignInfo) + "]";
                            // The final stage adds the owned-vehicle fields and is kept only if
                            // the full object still fits.
                            if (campaignJsonInfo.Length < charsAvailableForCampaignInfo)
                            {
                                result = campaignJsonInfo;
                            }
                        }
                    }
                }
            }

            return result;
            
        }
        /// <summary>
        /// per  LeadSource.ConsumerRequest si richiede,
        /// in base al tipo di chiamata a servizio(campagna),
        /// di passare TDR(test drive),
        /// SL1 per tutti gli altri tipi di richieste
        /// </summary>
        /// <param name="category"></param>
        /// <returns></returns>       
        private FormLeadFordCampaigns MapCampaigns(FormLeadCategory category)
        {
            
            // Each branch returns a new object with the campaign id, sub-channel "12", a subject
            // and a campaign code. The subject becomes SourceDescription, CampaignName and the CS
            // value in the comments JSON. The campaign id must parse as an integer for the
            // comments JSON, and the ids of the test-drive branches must match the list used for
            // ConsumerRequest.
            switch (category)
            {
                case FormLeadCategory.PreventivoUsato:
                    return new FormLeadFordCampaigns()
                    {
                        IDCampaign = "68",
                        IDSubChannel = "12",
                        Subject = "Preventivo Usato",
                        IDLeap = "ITADWS0003"
                    };
                case FormLeadCategory.PreventivoNuovo:
                    return new FormLeadFordCampaigns()
                    {
                        IDCampaign = "67",
                        IDSubChannel = "12",
                        Subject = "Preventivo Nuovo",
                        IDLeap = "ITADWS0001"
                    };
                // Id "66" is in the TDR list in MapFormLeadToLeapLead, so used-vehicle test drives
                // send "TDR".
                case FormLeadCategory.TestDriveUsato:
                    return new FormLeadFordCampaigns()
                    {
                        IDCampaign = "66",
                        IDSubChannel = "12",
                        Subject = "Test Drive Usato",
                        IDLeap = "ITADWS0004"
                    };
                // Id "65" is also in the TDR list, so new-vehicle test drives send "TDR".
                case FormLeadCategory.TestDriveNuovo:
                    return new FormLeadFordCampaigns()
                    {
                        IDCampaign = "65",
                        IDSubChannel = "12",
                        Subject = "Test Drive Nuovo",
                        IDLeap = "ITADWS0002"
                    };
                case FormLeadCategory.FinanziamentoUsato:
                    return new FormLeadFordCampaigns()
                    {
                        IDCampaign = "70",
                        IDSubChannel = "12",
                        Subject = "Richiesta Finanziamento Usato",
                        IDLeap = "ITADWS0006"
                    };
                case FormLeadCategory.FinanziamentoNuovo:
                    return new FormLeadFordCampaigns()
                    {
                        IDCampaign = "69",
                        IDSubChannel = "12",
                        Subject = "Richiesta Finanziamento Nuovo",
                        IDLeap = "ITADWS0005"
                    };

                case FormLeadCategory.PermutaUsato:
                    return new FormLeadFordCampaigns()
                    {
                        IDCampaign = "77",
                        IDSubChannel = "12",
                        Subject = "Permuta Usato",
                        IDLeap = "ITADWS0008"
                    };
                case FormLeadCategory.PermutaNuovo:
                    return new FormLeadFordCampaigns()
                    {
                        IDCampaign = "76",
                        IDSubChannel = "12",
                        Subject = "Permuta Nuovo",
                        IDLeap = "ITADWS0007"
                    };
                case FormLeadCategory.IncentiviRegionali:
                    return new FormLeadFordCampaigns()
                    {
                        IDCampaign = "2206",
                        IDSubChannel = "12",
                        Subject = "Incentivi regionali",
                        IDLeap = "ITADWS0014"
                    };
                case FormLeadCategory.AssistenzaTagliando:
                    return new FormLeadFordCampaigns()
                    {
                        IDCampaign = "71",
                        IDSubChannel = "12",
                        Subject = "Assistenza Tagliando",
                        IDLeap = "ITADWS0012"
                    };
                case FormLeadCategory.AssistenzaOfficina:
                    return new FormLeadFordCampaigns()
                    {
                        IDCampaign = "72",
                        IDSubChannel = "12",
                        Subject = "Assistenza Officina",
                        IDLeap = "ITADWS0013"
                    };
                case FormLeadCategory.AssistenzaCarrozzeria:
                    return new FormLeadFordCampaigns()
                    {
                        IDCampaign = "73",
                        IDSubChannel = "12",
                        Subject = "Assistenza Carrozzeria",
                        IDLeap = "ITADWS0009"
                    };
                case FormLeadCategory.AssistenzaRevisione:
                    return new FormLeadFordCampaigns()
                    {
                        IDCampaign = "74",
                        IDSubChannel = "12",
                        Subject = "Assistenza Revisione",
                        IDLeap = "ITADWS0010"
                    };
                // Several categories share campaign code "ITADWS0011": this one, FormConcorso,
                // RoadShowMustangMCHE, PartitaIvaForm and the default. They differ only in
                // campaign id and subject.
                case FormLeadCategory.ContattoGenerico:
                    return new FormLeadFordCampaigns()
                    {
                        IDCampaign = "75",
                        IDSubChannel = "12",
                        Subject = "Contatto Generico",
                        IDLeap = "ITADWS0011"
                    };
                case FormLeadCategory.FormConcorso:
                    return new FormLeadFordCampaigns()
                    {
                        IDCampaign = "2377",
                        IDSubChannel = "12",
                        Subject = "Concorso",
                        IDLeap = "ITADWS0011"
                    };
                case FormLeadCategory.RoadShowMustangMCHE:
                    return new FormLeadFordCampaigns()
                    {
                        IDCampaign = "2395",
                        IDSubChannel = "12",
                        Subject = "RoadShow Mustang Mach-E",
                        IDLeap = "ITADWS0011"
                    };
                case FormLeadCategory.PreventivoUsatoFordApproved:
                    return new FormLeadFordCampaigns()
                    {
                        IDCampaign = "2416",
                        IDSubChannel = "12",
                        Subject = "Preventivo Usato Ford Approved",
                        IDLeap = "ITADWS0015"
                    };
                // Id "2417" is in the TDR list, so this category sends "TDR".
                case FormLeadCategory.TestDriveUsatoFordApproved:
                    return new FormLeadFordCampaigns()
                    {
                        IDCampaign = "2417",
                        IDSubChannel = "12",
                        Subject = "Test Drive Usato Ford Approved",
                        IDLeap = "ITADWS0016"
                    };
                case FormLeadCategory.FinanziamentoUsatoFordApproved:
                    return new FormLeadFordCampaigns()
                    {
                        IDCampaign = "2418",
                        IDSubChannel = "12",
                        Subject = "Richiesta Finanziamento Usato Ford Approved",
                        IDLeap = "ITADWS0017"
                    };
                case FormLeadCategory.PermutaUsatoFordApproved:
                    return new FormLeadFordCampaigns()
                    {
                        IDCampaign = "2419",
                        IDSubChannel = "12",
                        Subject = "Permuta Usato Ford Approved",
                        IDLeap = "ITADWS0018"
                    };
                // The CampagnaMachE case that follows this one returns id "2489", which is also in
                // the TDR list.
                case FormLeadCategory.CampagnaKuga:
                    return new FormLeadFordCampaigns()
                    {
                        IDCampaign = "2433",
                        IDSubChannel = "12",
                        Subject = "Kuga Fast End Extra",
                        IDLeap = "ITADWS0019"
                    };case FormLeadCategory.CampagnaMachE:
                    return new FormLeadFordCampaigns()
                    {
                        IDCampaign = "2489",
                        IDSubChannel = "12",
                        Subject = "Richiesta TDR Mach-E (DWS)",
                        IDLeap = "ITADWS0020"
                    };  
                //Campagna Business supportata SOLO a partire da Marzo
                case FormLeadCategory.PartitaIvaForm:
                    return new FormLeadFordCampaigns()
                    {
                        IDCampaign = "3556",
                        IDSubChannel = "12",
                        Subject = "Campagna Business Partita IVA",
                        IDLeap = "ITADWS0011"
                    };
                // The default returns the same values as ContattoGenerico, so any category without
                // its own case is sent as a generic contact.
                default:
                    return new FormLeadFordCampaigns()
                    {
                        IDCampaign = "75",
                        IDSubChannel = "12",
                        Subject = "Contatto Generico",
                        IDLeap = "ITADWS0011"
                    };
            }

        }
        /// <summary>
        /// Maps the single-letter fuel code to the numeric fuel type string used in VoiFuelType.
        /// The comparison ignores case because the code is upper-cased first, so "d" gives "2".
        /// Codes "H", "I" and "W" all map to "6", and any unknown letter maps to "1".
        /// </summary>
        private string MapFuelType(string fromFuelCode)
        {
            // An empty or null code returns null instead of the "1" fallback, so no fuel type is
            // set.
            if (string.IsNullOrEmpty(fromFuelCode)) return null;
            string result = "";
            switch (fromFuelCode.ToUpper())
            {
                case "B":///Benzina
                    result = "1";
                    break;
                case "D":///Diesel
                    result = "2";
                    break;
                case "E":///Elettrica
                    result = "3";
                    break;
                case "W":///Elettrica
                    result = "6";
                    break;
                case "G":///Gpl
                    result = "4";
                    break;
                case "H":///Ibrida
                    result = "6";
                    break;
                case "I":///Ibrida
                    result = "6";
                    break;
                case "M":///Metano
                    result = "5";
                    break;
                // An unrecognized code is mapped to the same value as "B".
                default:
                    result = "1";///For missing content please use GENERAL for the mapping Gasoline Unspecified
                    break;
            }
            return result;
        }
        /// <summary>
        /// Sends one mapped lead and turns every handled outcome into a LEAPAPISendResult: OK only
        /// for HTTP 200, TooManyRequest for 429, Error for any other status, and InvalidAccessToken
        /// when no token could be obtained. Serialization, token or client failures are logged with
        /// the payload and rethrown to the caller.
        /// </summary>
        public LEAPAPISendResult SendLead(LEAPLead lead)
        {
            string request = "";
            try
            {
                ///serializzo l'oggetto json con i casing come desiderato dal LEAPAPI server
                request = JsonConvert.SerializeObject(lead);

                ///getAccessToken
                LEAPOAuth2 leapOAuth2 = new LEAPOAuth2(_options);
                // A new LEAPOAuth2 is created and a token requested on every call; a null or empty
                // token skips the HTTP request entirely.
                var token = leapOAuth2.GetAccessToken();

                if (!string.IsNullOrEmpty(token))
                {

                    ///REST API LEAP Ford CRM
                    var client = new RestClient(_options.LeapLeadUrl);
                    var requestREST = new RestRequest
                    {
                        Method = RestSharp.Method.Post
                    };
                    requestREST.AddHeader("Content-Type", "application/json");
                    requestREST.AddHeader("Accept", "application/json");
                    // The body is the JSON serialized above, posted with the bearer token as
                    // authorization.
                    requestREST.AddHeader("Authorization", "Bearer " + token);
                    requestREST.AddParameter("application/json", request, RestSharp.ParameterType.RequestBody);
                    
                    // RestSharp usually reports a failed connection as a response with status 0
                    // and an ErrorMessage instead of throwing, so such failures go to the Error
                    // branch below.
                    var response = client.Execute(requestREST);

                    // The full serialized payload is logged after the call, whatever the response
                    // status turns out to be.
                    _logger.LogInformation("LEAP try to send json - " + (!string.IsNullOrEmpty(request) ? request : "nojson"));
                    // Only 200 counts as success; any other status, including other 2xx codes,
                    // goes to the error branch.
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        // If building the name message throws, for example because CustomerInfo is
                        // null, the JSON payload is logged instead, and the send is still reported
                        // as OK.
                        try
                        {
                            _logger.LogInformation("LEAP OK for - " + lead.CustomerInfo.LastName + lead.CustomerInfo.FirstName);
                        }
                        catch
                        {
                            _logger.LogInformation("LEAP OK json - " + (!string.IsNullOrEmpty(request) ? request : "nojson"));
                        }
                        return new LEAPAPISendResult
                        {
                            Result = LEAPAPISendResultType.OK,
                            ErrorMsg = ""
                        };
                    }
                    else
                    {

                        // Status code, description, response body and RestSharp error message are
                        // joined into one string, which is both logged and returned as ErrorMsg.
                        string errResult = $"{response.StatusCode} - {response.StatusDescription} - {response.Content} - {response.ErrorMessage}";


                        _logger.LogError("LEAP err response - {0} - Tracing json payload: {1}", errResult, (!string.IsNullOrEmpty(request) ? request : "no json to show"));
                        // Status 429 gets its own result type, which lets a caller tell rate
                        // limiting apart from other failures.
                        if (response.StatusCode == HttpStatusCode.TooManyRequests)
                        {
                            return new LEAPAPISendResult
                            {
                                Result = LEAPAPISendResultType.TooManyRequest,
                                ErrorMsg = errResult
                            };
                        }
                        else
                        {
                            return new LEAPAPISendResult
                            {
                                Result = LEAPAPISendResultType.Error,
                                ErrorMsg = errResult
                            };
                        }

                    }
                }
                else
                {
                    return new LEAPAPISendResult
                    {
                        Result = LEAPAPISendResultType.InvalidAccessToken,
                        ErrorMsg = "InvalidAccessToken"
                    };
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("LEAP err response (catch) {0} - Tracing json payload: {1}", ex.Message, (!string.IsNullOrEmpty(request) ? request : "no json to show"));
                // Rethrows after logging, so only failures before or outside the HTTP response
                // handling reach the caller as exceptions.
                throw ex;
            }
        }
    }
}
