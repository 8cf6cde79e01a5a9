/*
 * Defines three shapes of lead form data, each read from a FormLead.ContentData JSON string with
 * Newtonsoft, plus a four-field campaign record. Property names match the JSON keys directly, with
 * no JsonProperty attributes, so renaming a property stops it from reading keys already stored.
 * Each BuildFromJson returns a non-null object: a null argument is swapped out before parsing, and
 * a null parse result becomes a new instance. Malformed JSON still throws to the caller.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Zalrador.Core.Data.Models
{
    /// <summary>
    /// The form fields of a Ford lead, stored as JSON in FormLead.ContentData.
    /// </summary>
    public class FormLeadContentData
    {
        public string nome { get; set; }
        public string cognome { get; set; }
        public string email { get; set; }
        public string telefono { get; set; }
        public string cap { get; set; }
        public string comune { get; set; }
        public string provincia { get; set; }
        public string note { get; set; }
        public string modello_interesse { get; set; }
        public string veicolo_posseduto_brand { get; set; }
        public string veicolo_posseduto_modello { get; set; }
        public string veicolo_posseduto_km { get; set; }
        public string veicolo_posseduto_anno { get; set; }
        public string usato_brand { get; set; }
        public string usato_modello { get; set; }
        public string usato_anno { get; set; }
        public string usato_vin { get; set; }
        public string preferenza_contatto { get; set; }
        public string preferenza_data { get; set; }
        public string preferenza_orario { get; set; }
        public string privacy_mail { get; set; }
        public string privacy_telefono { get; set; }
        public string privacy_postale { get; set; }
        public string url_referrer { get; set; }
        public string vehicleuid { get; set; }
        /// <summary>
        /// A missing key leaves this false, the bool default.
        /// </summary>
        public bool SendDirectToDealer { get; set; }
        /// <summary>
        /// This is the only class here that normalizes a collection. After BuildFromJson the
        /// dictionary is empty when the JSON had none, so callers can enumerate it or call
        /// TryGetValue without a null check.
        /// </summary>
        public Dictionary<string, string> campaign_parameters { get; set; }

        public static FormLeadContentData BuildFromJson(string json)
        {
            // For example, BuildFromJson(null) parses an empty string instead of passing null to
            // Newtonsoft. If that parse yields null, a new instance comes back with every string
            // null and SendDirectToDealer false.
            var data = JsonConvert.DeserializeObject<FormLeadContentData>(json ?? "") ?? new FormLeadContentData();
            data.campaign_parameters = data.campaign_parameters ?? new Dictionary<string, string>();
            return data;
        }
    }

    /// <summary>
    /// Holds four strings; unlike the other classes in this file, it has no BuildFromJson.
    /// </summary>
    public class FormLeadFordCampaigns
    {
        public string IDCampaign { get; set; }
        public string IDSubChannel { get; set; }
        public string Subject { get; set; }
        public string IDLeap { get; set; }
    }

    /// <summary>
    /// The form fields of a Triumph contact lead, stored as JSON in FormLead.ContentData.
    /// </summary>
    public class FormLeadTriumphContentData
    {
        public string nome { get; set; }
        public string cognome { get; set; }
        public string email { get; set; }
        public string telefono { get; set; }
        public string modello_interesse { get; set; }
        public string versione_interesse { get; set; }
        public string preferenza_data { get; set; }
        public string preferenza_orario { get; set; }
        public string veicolo_posseduto_brand { get; set; }
        public string veicolo_posseduto_modello { get; set; }
        public string veicolo_posseduto_km { get; set; }
        public string veicolo_posseduto_anno { get; set; }
        public string veicolo_posseduto_targa { get; set; }
        public string moto_sostitutiva { get; set; }
        public string lavaggio { get; set; }
        public string finanziamento { get; set; }
        public string permuta { get; set; }
        public string testride { get; set; }
        /// <summary>
        /// anticipo and nrate are the only typed numbers in this class. Absent keys stay null,
        /// numeric strings convert, and text that Newtonsoft cannot convert throws during
        /// BuildFromJson.
        /// </summary>
        public decimal? anticipo { get; set; }
        public int? nrate { get; set; }
        public string tipologia_interesse { get; set; }
        public string intervento_assistenza { get; set; }
        public string privacy_servizio { get; set; }
        public string privacy_marketing { get; set; }
        public string note { get; set; }
        public string extra_note { get; set; }
        public string sede { get; set; }
        public string sobject_form { get; set; }

        public static FormLeadTriumphContentData BuildFromJson(string json)
        {
            // Unlike FormLeadContentData.BuildFromJson, nothing needs normalizing after parsing,
            // because every member is a string or a nullable number.
            return JsonConvert.DeserializeObject<FormLeadTriumphContentData>(json ?? "") ?? new FormLeadTriumphContentData();
        }
    }

    /// <summary>
    /// The form fields of a Triumph online booking (a deposit on a motorcycle), stored as JSON in FormLead.ContentData.
    /// </summary>
    public class FormLeadTriumphBookingData
    {
        public string booking_nome { get; set; }
        public string booking_cognome { get; set; }
        public string booking_email { get; set; }
        public string booking_telefono { get; set; }
        public string booking_indirizzo { get; set; }
        public string booking_citta { get; set; }
        public string booking_cap { get; set; }
        public string booking_provincia { get; set; }
        public string booking_note { get; set; }
        public string booking_privacy_servizio { get; set; }
        public string booking_privacy_marketing { get; set; }
        public string booking_vehicle { get; set; }
        public string booking_price { get; set; }
        public string booking_url { get; set; }
        public string booking_condizioni_generali_prenotazione_specifiche { get; set; }
        public string condizioni_generali_prenotazione { get; set; }
        public string url_referrer { get; set; }

        public static FormLeadTriumphBookingData BuildFromJson(string json)
        {
            // Uses the same guard as above. booking_price stays a string, so any numeric use must
            // parse it first.
            return JsonConvert.DeserializeObject<FormLeadTriumphBookingData>(json ?? "") ?? new FormLeadTriumphBookingData();
        }
    }
}
