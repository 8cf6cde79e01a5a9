/*
 * Plain data classes for a lead-sending API: a send outcome with optional error text, a bearer
 * token record, and a lead that groups VOI, source, contact, customer and additional-data
 * sections.
 */
using System.Collections.Generic;

namespace Zalrador.Core.Services.FordCRM
{
    public class LEAPAPISendResult
    {
        public LEAPAPISendResultType Result { get; set; }
        public string ErrorMsg { get; set; }
        public LEAPAPISendResult()
        {
            
        }
    }
    public class LEAPBearerToken
    {
        /// <summary>
        /// These snake_case names stay as written, because a serializer that maps by exact property
        /// name reads the matching keys through them.
        /// </summary>
        public string token_type { get; set; }
        public string access_token { get; set; }
        public int expires_in { get; set; }
        public double consented_on { get; set; }
        public string scope { get; set; }
        public LEAPBearerToken()
        {
            
        }
    }





    #region JSON
    public class LEAPLead
    {
        public VOI VOI { get; set; }
        public Leadsource LeadSource { get; set; }
        public Customercontacts CustomerContacts { get; set; }
        public Customerinfo CustomerInfo { get; set; }
        public Customerleadinfo CustomerLeadInfo { get; set; }
        public SourceAdditionalData SourceAdditionalData { get; set; }
        /// <summary>
        /// Every nested section is created up front, so callers can set fields such as CustomerInfo
        /// members without null checks.
        /// </summary>
        public LEAPLead()
        {
            LeadSource = new Leadsource();
            // The contact list starts empty rather than null, so contacts can be added straight
            // away.
            CustomerContacts = new Customercontacts() { CustomerContactInfo = new List<Customercontactinfo>()};
            CustomerInfo = new Customerinfo();
            CustomerLeadInfo = new Customerleadinfo();
            VOI = new VOI();
            SourceAdditionalData = new SourceAdditionalData();
        }
    }


    #endregion

}
