/*
 * Defines the queued form lead, its delivery states and its form categories, plus a small error
 * record. A lead keeps its raw form fields as JSON text in ContentData. Its delivery members
 * record the state reached, the time, any error text and an optional integer result. Both enums
 * keep extra names that alias existing numbers, so either name reads and writes the same int.
 */
using System;

namespace Zalrador.Core.Data.Models
{
    /// <summary>
    /// A lead sent from a site's form (Ford or Triumph), queued until it is delivered.
    /// </summary>
    public class FormLead
    {
        public int ID { get; set; }
        public int IDDealer { get; set; }
        public int CategoryID { get; set; }
        public string ContentData { get; set; }
        public string Url { get; set; }
        public string Sender { get; set; }
        public string Recipients { get; set; }
        public DateTime RequestDate { get; set; }
        public FormLeadDeliveryStatus DeliveryStatus { get; set; }
        /// <summary>
        /// DeliveryDate is nullable, unlike RequestDate, so a lead can exist with no delivery time;
        /// LEAPResult is likewise optional.
        /// </summary>
        public DateTime? DeliveryDate { get; set; }
        public string DeliveryError { get; set; }
        public int? LEAPResult { get; set; }

        /// <summary>
        /// Gives a one-line summary of the identity fields. For example, ID 7, dealer 12 and
        /// category 1 give "ID 7 - Dealer 12 - Category 1 - Sender ... - Url ...". ContentData and
        /// Recipients are left out.
        /// </summary>
        public override string ToString()
        {
            return $"ID {ID} - Dealer {IDDealer} - Category {CategoryID} - Sender {Sender} - Url {Url}";
        }
    }

    public enum FormLeadDeliveryStatus
    {
        Undelivered = 0,
        Processing = 1,
        Delivered = 2,
        Rejected = 3,
        /// <summary>
        /// These are aliases: NotDelivered equals Undelivered (0) and NotDeliveredStop equals
        /// Rejected (3), so comparisons match either name. Converting 0 or 3 back to text may give
        /// either name, so code should compare values, not strings.
        /// </summary>
        NotDelivered = Undelivered,
        NotDeliveredStop = Rejected
    }

    /// <summary>
    /// The form categories (FormLead.CategoryID); the second names are the ones the LEAP mapping uses.
    /// </summary>
    public enum FormLeadCategory
    {
        /// <summary>
        /// The numbers 1 to 44 are the values CategoryID holds, so renumbering a member changes
        /// what existing leads mean.
        /// </summary>
        Preventivo_Nuovo = 1,
        Preventivo_Usato = 2,
        Richiesta_TDR_MachE = 3,
        Test_Drive_Usato = 4,
        Richiesta_Finanziamento_Nuovo = 5,
        Richiesta_Finanziamento_Usato = 6,
        Richiesta_Permuta_Nuovo = 7,
        Assistenza_Tagliando = 8,
        Assistenza_Officina = 9,
        Assistenza_Carrozzeria = 10,
        Assistenza_Revisione = 11,
        Richiesta_Permuta_Usato = 12,
        Incentivi = 13,
        Generico = 14,
        Skoda_Preventivo_Nuovo = 15,
        Test_Drive_Nuovo = 16,
        Concorso = 17,
        RoadShow_Mustang_Mache = 18,
        Preventivo_Usato_Ford_Approved = 19,
        Test_Drive_Usato_Ford_Approved = 20,
        Richiesta_Finanziamento_Usato_Ford_Approved = 21,
        Richiesta_Permuta_Usato_Ford_Approved = 22,
        Assistenza_Tagliando_hidden_page = 23,
        Assistenza_Officina_hidden_page = 24,
        Assistenza_Carrozzeria_hidden_page = 25,
        Assistenza_Revisione_hidden_page = 26,
        Kuga_FastEnd_Extra = 27,
        Ford_Business_Partita_IVA = 28,
        FordPro_Assistenza_Big = 29,
        FordPro_Assistenza_Small = 30,
        FordPro_Charging_Big = 31,
        FordPro_Charging_Small = 32,
        FordPro_FleetSolutions_Big = 33,
        FordPro_FleetSolutions_Small = 34,
        FordPro_Software_Big = 35,
        FordPro_Software_Small = 36,
        FordPro_Veicoli_Big = 37,
        FordPro_Veicoli_Small = 38,
        Transit_Custom_Design_esterni = 39,
        Transit_Custom_Design_interni = 40,
        ETransit_Minisito_Custom = 41,
        Transit_Custom_Specifiche_tecniche = 42,
        Transit_Custom_Tecnologia = 43,
        Transit_Custom_Offerte = 44,

        /// <summary>
        /// The second names alias the numbers above. For example, PreventivoNuovo and
        /// Preventivo_Nuovo are both 1, and CampagnaMachE equals Richiesta_TDR_MachE, which is 3.
        /// </summary>
        PreventivoNuovo = Preventivo_Nuovo,
        PreventivoUsato = Preventivo_Usato,
        TestDriveNuovo = Test_Drive_Nuovo,
        TestDriveUsato = Test_Drive_Usato,
        FinanziamentoNuovo = Richiesta_Finanziamento_Nuovo,
        FinanziamentoUsato = Richiesta_Finanziamento_Usato,
        PermutaNuovo = Richiesta_Permuta_Nuovo,
        PermutaUsato = Richiesta_Permuta_Usato,
        IncentiviRegionali = Incentivi,
        AssistenzaTagliando = Assistenza_Tagliando,
        AssistenzaOfficina = Assistenza_Officina,
        AssistenzaCarrozzeria = Assistenza_Carrozzeria,
        AssistenzaRevisione = Assistenza_Revisione,
        ContattoGenerico = Generico,
        FormConcorso = Concorso,
        RoadShowMustangMCHE = RoadShow_Mustang_Mache,
        PreventivoUsatoFordApproved = Preventivo_Usato_Ford_Approved,
        TestDriveUsatoFordApproved = Test_Drive_Usato_Ford_Approved,
        FinanziamentoUsatoFordApproved = Richiesta_Finanziamento_Usato_Ford_Approved,
        PermutaUsatoFordApproved = Richiesta_Permuta_Usato_Ford_Approved,
        CampagnaKuga = Kuga_FastEnd_Extra,
        CampagnaMachE = Richiesta_TDR_MachE,
        PartitaIvaForm = Ford_Business_Partita_IVA
    }

    /// <summary>
    /// Pairs a DateTime with a message string.
    /// </summary>
    public class ErrorDetail
    {
        public DateTime DateTime { get; set; }
        public string msg { get; set; }
    }
}
