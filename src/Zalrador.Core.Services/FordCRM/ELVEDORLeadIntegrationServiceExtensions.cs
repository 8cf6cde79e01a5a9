/*
 * Renders a lead record as multi-line text, one "name: value" line per field, with the 29 fields
 * listed alphabetically by name. The single extension method builds the whole string in one
 * interpolation.
 */
using System;
using TorreRio.FordCRMService;

namespace Zalrador.Core.Services.FordCRM
{
    public static class ELVEDORLeadIntegrationServiceExtensions
    {
        /// <summary>
        /// Because it is an extension method, it can be called on a null lead, but it then throws
        /// NullReferenceException on the first field access.
        /// </summary>
        public static string ELVEDOR_LeadDws_ToString(this LeadDws lead)
        {
            // Lines are joined with the platform's Environment.NewLine and there is no trailing
            // newline. A null field prints nothing after its colon, so "cap: " appears with an
            // empty value.
            return $"campagna: {lead.campagna}{Environment.NewLine}cap: {lead.cap}{Environment.NewLine}cognome: {lead.cognome}{Environment.NewLine}comune: {lead.comune}{Environment.NewLine}dealer: {lead.dealer}{Environment.NewLine}email: {lead.email}{Environment.NewLine}id: {lead.id}{Environment.NewLine}lead_date: {lead.lead_date}{Environment.NewLine}lead_url: {lead.lead_url}{Environment.NewLine}modello_interesse: {lead.modello_interesse}{Environment.NewLine}nome: {lead.nome}{Environment.NewLine}note: {lead.note}{Environment.NewLine}preferenza_contatto: {lead.preferenza_contatto}{Environment.NewLine}preferenza_data: {lead.preferenza_data}{Environment.NewLine}preferenza_orario: {lead.preferenza_orario}{Environment.NewLine}privacy_marketing: {lead.privacy_marketing}{Environment.NewLine}privacy_servizio: {lead.privacy_servizio}{Environment.NewLine}provincia: {lead.provincia}{Environment.NewLine}subchannel: {lead.subchannel}{Environment.NewLine}subject: {lead.subject}{Environment.NewLine}telefono: {lead.telefono}{Environment.NewLine}usato_anno: {lead.usato_anno}{Environment.NewLine}usato_brand: {lead.usato_brand}{Environment.NewLine}usato_modello: {lead.usato_modello}{Environment.NewLine}usato_vin: {lead.usato_vin}{Environment.NewLine}veicolo_posseduto_anno: {lead.veicolo_posseduto_anno}{Environment.NewLine}veicolo_posseduto_brand: {lead.veicolo_posseduto_brand}{Environment.NewLine}veicolo_posseduto_km: {lead.veicolo_posseduto_km}{Environment.NewLine}veicolo_posseduto_modello: {lead.veicolo_posseduto_modello}";
        }
    }
}
