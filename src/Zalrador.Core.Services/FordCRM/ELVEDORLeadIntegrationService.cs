/*
 * Moves web form leads from a database queue to downstream channels and writes each outcome back
 * as a delivery status. QueueLeadInfo inserts a lead. SendUndeliveredLeadsToCRM, holding a
 * database-backed semaphore, collects leads left in Processing plus a batch of Undelivered ones
 * and marks the latter Processing. It then sends leads flagged SendDirectToDealer by SMTP email,
 * and all other leads as one batch to the ELVEDOR SOAP service and then one by one to LEAP. LEAP
 * outcomes go into an in-memory buffer before the database write, so a failed write is retried on
 * the next run and the lead is not fetched again meanwhile. MapToLeadDWS, MapCampaigns and
 * ConvertDataInEmailText turn a lead's JSON content into the SOAP object, the campaign codes and
 * the HTML email body.
 */
using TorreRio.FordCRMService;
using Medallion.Threading.Sql;
using MailKit.Net.Smtp;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using MimeKit;
using Newtonsoft.Json;
using Zalrador.Core.Data.Interfaces;
using Zalrador.Core.Data.Models;
using Zalrador.Core.Data.Providers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Text;
using MailKit.Security;
using Microsoft.Extensions.DependencyInjection;

namespace Zalrador.Core.Services.FordCRM
{
    /// <summary>
    /// Implements IFormLeadIntegrationService and is built by dependency injection. Because its
    /// settings come through IOptionsSnapshot, configuration values are read per scope rather than
    /// once per process.
    /// </summary>
    public class ELVEDORLeadIntegrationService : IFormLeadIntegrationService
    {
        /// <summary>
        /// The queue table accessor. Every status change made by this class goes through one of its
        /// two UpdateLeadDelivery overloads, one with a numeric result code and one without.
        /// </summary>
        private IFormLeadsProvider _formLeadsProvider;
        private ILogger<ELVEDORLeadIntegrationService> _logger;
        /// <summary>
        /// This is not injected: SendToLEAP resolves it from VehicleExtensions.Instance on every
        /// call and stores it here.
        /// </summary>
        private ILEAPFormLeadIntegrationService _leapService;
        /// <summary>
        /// Holds LEAP outcomes keyed by lead ID until they are written to the database. A lead
        /// whose ID is still present is skipped when leads are fetched. An entry leaves the buffer
        /// only after its UpdateLeadDelivery call succeeds.
        /// </summary>
        private ILeadsBufferService<LEAPAPISendResult> _LEAPLeadsToUpdateOnDB;
        /// <summary>
        /// AllowUnQueueLeads is read from this at the start of every send cycle, while CrmEndpoint
        /// is read only once, in the constructor.
        /// </summary>
        private IOptionsSnapshot<LeadIntegrationServiceOptions> _options;
        /// <summary>
        /// Default SOAP endpoint, replaced by CrmEndpoint when configured. Its scheme selects the
        /// binding security mode in SendToELVEDOR.
        /// </summary>
        private string _endpoint = "https://www.crm-service.example/WsCrm/Crm.asmx";
        /// <summary>
        /// SMTP host, port, SSL flag, credentials, sender and test-recipient settings read by
        /// SendEmail. The simulate branch sets TestEmail to true on this same instance.
        /// </summary>
        private EmailOptions _emailOptions;

        /// <summary>
        /// No LEAP service is taken here. It is looked up later, inside SendToLEAP.
        /// </summary>
        public ELVEDORLeadIntegrationService(IFormLeadsProvider formLeadsProvider, ILeadsBufferService<LEAPAPISendResult> LEAPleadsBufferService,
            ILogger<ELVEDORLeadIntegrationService> logger,
            IOptionsSnapshot<LeadIntegrationServiceOptions> options, IOptionsSnapshot<EmailOptions> emailOptions)
        {
            _formLeadsProvider = formLeadsProvider;
            _logger = logger;
            _LEAPLeadsToUpdateOnDB = LEAPleadsBufferService;
            _options = options;
            // Falls back to the built-in endpoint when options, its Value, or CrmEndpoint is null.
            _endpoint = options?.Value?.CrmEndpoint ?? _endpoint;
            // Resolves to null when either the snapshot or its Value is null, the same as
            // emailOptions?.Value.
            _emailOptions = emailOptions != null && emailOptions.Value != null ? emailOptions.Value : null;
        }

        /// <summary>
        /// Memorizza una segnalazione sul DB della coda.
        /// </summary>
        /// <param name="lead"></param>
        public void QueueLeadInfo(FormLead lead)
        {
            try
            {
                // The insert is the only step, so a failure here means the lead was never queued.
                _formLeadsProvider.InsertLead(lead);
            }
            catch (Exception ex)
            {
                // Logs the lead through its ToString and rethrows, so the caller still sees the
                // failure and can decide whether to retry.
                _logger.LogError(ex, $"Error queuing lead {lead}");
                throw;
            }
        }

        /// <summary>
        /// Legge le segnalazioni non spedite dalla tabelle e le invia a LEAP API.
        /// Le segnalazioni ritornate da LEAP come non spedite (es. errato accessToken)
        /// restano nella tabella e possono essere rispedite successivamente.
        /// </summary>
        /// <param name="take"></param>
        public void SendUndeliveredLeadsToCRM(int take = 30, bool simulate = false)
        {
            // Only an explicit false disables the cycle. When options or its Value is null, the
            // method carries on.
            if (_options != null
                && _options.Value != null
                && !_options.Value.AllowUnQueueLeads)
            {
                return;
            }

            // Stays null if the locked read throws before the first query returns, and in that
            // case the whole send phase below is skipped.
            List<FormLead> leads = null;
            // Stays empty when ELVEDOR gives no answer, so no LEAP outcome is persisted for that
            // run.
            Dictionary<int, LEAPAPISendResult> result_leap = new Dictionary<int, LEAPAPISendResult>();
            // Filled by SendEmail in both branches and persisted at the end, even in simulate
            // mode.
            List<EsitoEmail> esitiEmail = null;
            try
            {
                string connectionstring = _formLeadsProvider.GetOriginalConnectionString();
                // A semaphore with a maximum count of 1 on the queue database acts as a
                // cross-process lock named "Unqueueleads". Acquire blocks until it is free. The
                // lock covers only fetching leads and marking them, not the sending, so two
                // instances never pick the same Undelivered lead.
                var dlmsql = new SqlDistributedSemaphore("Unqueueleads", 1, connectionstring);
                using (var handle = dlmsql.Acquire())
                {
                    // Leads left in Processing by an earlier run, such as one where ELVEDOR
                    // returned nothing, come first. Up to take Undelivered leads are then
                    // appended.
                    leads = _formLeadsProvider.GetProcessingLeadsOlderThan(30, 50).ToList();
                    leads.AddRange(_formLeadsProvider.GetUndeliveredLeads(take));
                    // Simulate mode leaves every status untouched, so the same leads appear again
                    // on the next real run.
                    if (simulate == false)
                    {
                        //Segno gli undelivered in processing
                        foreach (var lead in leads)
                        {
                            // Only the Undelivered leads are flipped, because the ones from the
                            // first query are already Processing.
                            if (lead.DeliveryStatus == FormLeadDeliveryStatus.Undelivered)
                            {
                                // Marking them Processing while the semaphore is held is what
                                // hides them from another instance's GetUndeliveredLeads call.
                                _formLeadsProvider.UpdateLeadDelivery(lead.ID, FormLeadDeliveryStatus.Processing, null, DateTime.Now);
                            }

                        }

                    }
                }

            }
            catch (Exception ex)
            {
                // The error is only logged. If it happens after the queries, for example during a
                // status update, the leads already in the list are still processed below.
                _logger.LogError(ex, $"Error reading undelivered leads");
            }

            if (leads != null && leads.Count > 0)
            {
                // Drops leads whose previous LEAP outcome is still buffered and not yet written.
                // Without this, such a lead could be sent to LEAP a second time.
                leads = leads.Where(l => !_LEAPLeadsToUpdateOnDB.IsLeadInBuffer(l.ID)).ToList();




                //Simulate cicle
                if (simulate)
                {
                    // Collects fake OK results only. No SOAP call is made in this branch.
                    List<EsitoDws> esitiDws = new List<EsitoDws>();
                    foreach (var l in leads.ToArray())
                    {
                        // Runs the DWS mapping purely to exercise it. The mapped object is
                        // discarded, and a mapping exception here is not caught by this method.
                        MapToLeadDWS(l);

                        esitiDws.Add(new EsitoDws() { id = l.ID.ToString(), Esito = "OK", Errore = "" });
                    }

                    //cerco i lead da inviare direttamente al dealer
                    var leadDirectDealer = GetLeadsMarkedAsSendDirectToDealer(leads);
                    // Except uses FormLeadEqualityComparer and also returns only distinct
                    // elements, so two entries the comparer treats as equal collapse to one.
                    leads = leads.Except(leadDirectDealer, new FormLeadEqualityComparer()).ToList(); //escludo quelli da inviare solo al dealer

                    //Invio Email
                    _emailOptions.TestEmail = true;
                    // This really connects to the SMTP server and sends. Only the recipient choice
                    // differs from the live branch.
                    esitiEmail = SendEmail(leadDirectDealer);
                    foreach (var l in leads)
                    {
                        // Every non-email lead gets a Disabled result. It is never written,
                        // because the persistence block below runs only when simulate is false.
                        result_leap.Add(l.ID, new LEAPAPISendResult { ErrorMsg = "", Result = LEAPAPISendResultType.Disabled });
                    }


                }
                else   //Implementation
                {
                    foreach (var l in leads)
                    {
                        // Recategorization happens before any mapping. When one of three
                        // categories meets one of five dealer IDs and the URL contains "mach-e" in
                        // any letter case, the lead becomes Richiesta_TDR_MachE. For example, a
                        // Test_Drive_Nuovo lead for dealer 48500 whose URL contains
                        // "Mustang-Mach-E" is then mapped by MapCampaigns to campaign 2489 instead
                        // of 65.
                        if (l.CategoryID == (int)FormLeadCategory.Richiesta_TDR_MachE || l.CategoryID == (int)FormLeadCategory.Test_Drive_Nuovo || l.CategoryID == (int)FormLeadCategory.Preventivo_Nuovo)
                        {
                            if (l.IDDealer == 48500 || l.IDDealer == 11200 || l.IDDealer == 27000 || l.IDDealer == 25700 || l.IDDealer == 57100)
                            {
                                if (l.Url.ToLower().Contains("mach-e"))
                                {
                                    // Only the in-memory object changes. Both ELVEDOR and LEAP
                                    // receive this object, so both see the new category.
                                    l.CategoryID = (int)FormLeadCategory.Richiesta_TDR_MachE;
                                }
                            }
                        }
                    }

                    //cerco i lead da inviare direttamente al dealer
                    var leadDirectDealer = GetLeadsMarkedAsSendDirectToDealer(leads);
                    // Leads flagged for the dealer leave the CRM path entirely and are handled by
                    // email only.
                    leads = leads.Except(leadDirectDealer, new FormLeadEqualityComparer()).ToList(); //escludo quelli da inviare solo al dealer

                    //se il CRM non risponde i lead restano in Processing e vengono ripresi dopo 30 minuti
                    if (SendToELVEDOR(leads) != null || leads.Count == 0)
                    {
                        // LEAP gets the same objects that SendToELVEDOR has already modified,
                        // including the dealer remapping.
                        result_leap = SendToLEAP(leads);
                    }
                    //Invio Email
                    esitiEmail = SendEmail(leadDirectDealer);

                }

                //Accodo y persiststo i risultati di LEAP
                if (!simulate)
                {
                    // The outcome is buffered before the database write. If UpdateLeadDelivery
                    // throws, the entry stays buffered, so the filter above skips the lead and the
                    // flush below retries the write.
                    _LEAPLeadsToUpdateOnDB.AddLeadsToBuffer(result_leap);
                    UpdateDBWithLEAPResponse(result_leap); //persist to db
                }

                //Aggiorno tutti i risultati di LEAP non salvati nel DB
                UpdateDBWithLEAPResponse(_LEAPLeadsToUpdateOnDB.Buffer); //persist to db

                //aggiorno i risultati di Email
                UpdateDBWithEmailResponse(esitiEmail);
            }
        }

        /// <summary>
        /// Aggiorna lo stato di ogni segnalazione in base alla sua risposta dalle API LEAP.
        /// </summary>
        /// <param name="esitiLEAP"></param>
        private void UpdateDBWithLEAPResponse(Dictionary<int, LEAPAPISendResult> esitiLEAP)
        {
            // A null or empty dictionary does nothing.
            if (esitiLEAP != null &&
                esitiLEAP.Count > 0)
            {
                foreach (var item in esitiLEAP)
                {
                    // OK becomes Delivered, and the numeric result code is stored with the
                    // message.
                    if (item.Value.Result == LEAPAPISendResultType.OK)
                    {
                        try
                        {
                            _formLeadsProvider.UpdateLeadDelivery(item.Key, FormLeadDeliveryStatus.Delivered, item.Value.ErrorMsg, (int)item.Value.Result, DateTime.Now);
                            // Removal comes after a successful write, inside the same try. A write
                            // that throws skips it, which keeps the entry for the next flush.
                            if (!_LEAPLeadsToUpdateOnDB.RemoveLeadToBuffer(item.Key)) _logger.LogError($"Error while removing from memory buffer lead {item.Key}.");
                        }
                        catch (Exception ex)
                        {
                            _logger.LogError(ex, $"Error updating lead {item.Key} after sent to CRM");

                        }
                    }
                    else if (item.Value.Result == LEAPAPISendResultType.InvalidAccessToken
                         || item.Value.Result == LEAPAPISendResultType.TooManyRequest)
                    {
                        //In caso di richiesta fallita poichè INVALID ACCESS TOKEN o TOO MANY REQUESTS lo memorizzo come non spedito in attesa di riprovare l'invio
                        try
                        {
                            // Undelivered puts the lead back into the pool that
                            // GetUndeliveredLeads reads, so it is resent on a later cycle.
                            _formLeadsProvider.UpdateLeadDelivery(item.Key, FormLeadDeliveryStatus.Undelivered, item.Value.ErrorMsg, (int)item.Value.Result, DateTime.Now);
                            if (!_LEAPLeadsToUpdateOnDB.RemoveLeadToBuffer(item.Key)) _logger.LogError($"Error while removing from memory buffer lead {item.Key}.");
                        }
                        catch (Exception ex)
                        {
                            _logger.LogError(ex, $"Error updating lead {item.Key} in Undelivered state after an invalid Access Token response from LEAP.");

                        }
                    }
                    else
                    {

                        // Every other value ends here, including Error and Disabled. For example,
                        // a lead in category 24 gets a Disabled result from SendToLEAP and is
                        // stored as Rejected with an empty message.
                        try
                        {
                            //in caso di BadRequest, Messaggio troppo grande o altri errori http lo segno come rifiutato
                            _formLeadsProvider.UpdateLeadDelivery(item.Key, FormLeadDeliveryStatus.Rejected, item.Value.ErrorMsg, (int)item.Value.Result, DateTime.Now);

                            // Removal happens only after a successful write, matching the other
                            // two branches.
                            if (!_LEAPLeadsToUpdateOnDB.RemoveLeadToBuffer(item.Key)) _logger.LogError($"Error while removing from memory buffer lead {item.Key}.");
                        }
                        catch (Exception ex)
                        {
                            _logger.LogError(ex, $"Error updating lead {item.Key} after sent to CRM");
                        }
                    }
                }
            }
        }

        private void UpdateDBWithELVEDORResponse()
        {
        }

        /// <summary>
        /// Turns each email outcome into a status: OK becomes Delivered, KO becomes Undelivered
        /// (resent on a later cycle) and STOP becomes Rejected. Each entry is handled in its own
        /// try, so one bad entry does not stop the rest.
        /// </summary>
        private void UpdateDBWithEmailResponse(IList<EsitoEmail> esiti)
        {
            {
                if (esiti != null &&
        esiti.Count > 0)
                {
                    foreach (var esito in esiti)
                    {

                        try
                        {
                            // An esito value outside these three cases leaves the lead's status
                            // unchanged.
                            switch (esito.Esito)
                            {
                                case FordCRM.esito.OK:
                                    {

                                        // The id was made from lead.ID in SendEmail, so parsing it
                                        // back gives the same integer.
                                        _formLeadsProvider.UpdateLeadDelivery(int.Parse(esito.id), FormLeadDeliveryStatus.Delivered, null, DateTime.Now);
                                        break;
                                    }
                                case FordCRM.esito.KO:
                                    {
                                        // The ErrorDetail, holding a timestamp and the accumulated
                                        // message, is stored as JSON text in the message column.
                                        _formLeadsProvider.UpdateLeadDelivery(int.Parse(esito.id), FormLeadDeliveryStatus.Undelivered, JsonConvert.SerializeObject(esito.Errore), DateTime.Now);
                                        break;
                                    }
                                case FordCRM.esito.STOP:
                                    {
                                        // STOP keeps the error detail too, so the reason for
                                        // rejection is kept with the lead.
                                        _formLeadsProvider.UpdateLeadDelivery(int.Parse(esito.id), FormLeadDeliveryStatus.Rejected, JsonConvert.SerializeObject(esito.Errore), DateTime.Now);
                                        break;
                                    }
                            }
                        }
                        catch (Exception ex)
                        {
                            _logger.LogError(ex, "Error updating lead " + esito.id + " after sent to Email");
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Sends leads one at a time and returns one result per lead ID. An exception on one lead
        /// becomes an Error result for that lead, and the loop goes on.
        /// </summary>
        private Dictionary<int, LEAPAPISendResult> SendToLEAP(IList<FormLead> leads)
        {
            Dictionary<int, LEAPAPISendResult> result = new Dictionary<int, LEAPAPISendResult>();
            // Resolved from the static service provider on every call rather than injected through
            // the constructor.
            _leapService = VehicleExtensions.Instance.GetService<ILEAPFormLeadIntegrationService>();
            // Set back to true for each lead at the first rule below, then cleared by any of three
            // exclusion rules.
            bool enableSend = false;
            foreach (var lead in leads)
            {
                try
                {
                    //Per 29600 Assogiare il codice dealer 12600

                    if (lead.IDDealer == 29600)
                    {
                        lead.IDDealer = 12600;
                    }

                    if (lead.IDDealer == 63000)
                    {
                        lead.IDDealer = 63010;
                    }

                    if (lead.IDDealer == 37700)
                    {
                        lead.IDDealer = 43700;
                    }


                    //fix richiesta Whatsapp dealer
                    if (lead.IDDealer == 10500)
                    {
                        lead.IDDealer = 10510;
                    }

                    // Each lead starts out enabled, so exclusions from an earlier lead do not
                    // carry over.
                    enableSend = true;
                    //disabilito invio lead a leap di tipo testdrive pulse 
                    if (lead.CategoryID == 24 || lead.CategoryID == 25 || lead.CategoryID == 26 || lead.CategoryID == 23)
                    {
                        enableSend = false;
                    }

                    //per dealer Demo diasbilito invio 
                    if (lead.IDDealer == 99999 || lead.IDDealer == 99998)
                    {
                        enableSend = false;
                    }

                    //si disattiva nuovamente l'invio dei moduli di contatto per assistenza
                    if (lead.CategoryID == (int)FormLeadCategory.Assistenza_Carrozzeria || lead.CategoryID == (int)FormLeadCategory.Assistenza_Officina || lead.CategoryID == (int)FormLeadCategory.Assistenza_Revisione || lead.CategoryID == (int)FormLeadCategory.Assistenza_Tagliando)
                    {
                        enableSend = false;
                    }

                    LEAPLead lead_leap = null;
                    LEAPAPISendResult result_leap;

                    //Invia e accoda risultati
                    if (enableSend)
                    {
                        // Only enabled leads are converted and sent, and the send result decides
                        // the status written later.
                        lead_leap = _leapService.MapFormLeadToLeapLead(lead);
                        result_leap = _leapService.SendLead(lead_leap);
                    }
                    else
                    {
                        // The synthetic Disabled result goes through the same path as a real
                        // result, and UpdateDBWithLEAPResponse stores it as Rejected.
                        result_leap = new LEAPAPISendResult { Result = LEAPAPISendResultType.Disabled, ErrorMsg = "" }; // fix per testdrive pulse lead4/cat9-90-91
                    }

                    // This switch only logs. Values not listed are still recorded below, just
                    // without a log line.
                    switch (result_leap.Result)
                    {
                        case LEAPAPISendResultType.OK:
                            _logger.LogInformation($"LEAP lead successfully sent - ID {lead.ID} - Dealer {lead.IDDealer}");
                            break;
                        case LEAPAPISendResultType.Disabled:
                            _logger.LogInformation($"LEAP lead disabled - ID {lead.ID} - Dealer {lead.IDDealer}");
                            break;
                        case LEAPAPISendResultType.Error:
                            _logger.LogError($"LEAP Error updating lead {lead.ID} - Dealer {lead.IDDealer} - Message {result_leap.ErrorMsg} - ContentData {lead.ContentData}");
                            break;
                        case LEAPAPISendResultType.InvalidAccessToken:
                            _logger.LogError($"LEAP Error updating lead {lead.ID} - Dealer {lead.IDDealer} - INVALID ACCESS TOKEN");
                            break;
                        case LEAPAPISendResultType.TooManyRequest:
                            _logger.LogError($"LEAP Error updating lead {lead.ID} - Dealer {lead.IDDealer} - INVALID ACCESS TOKEN");
                            break;
                    }

                    // Keyed by lead ID, which is the key UpdateDBWithLEAPResponse later passes to
                    // UpdateLeadDelivery.
                    result.Add(lead.ID, result_leap);

                }
                catch (Exception ex)
                {
                    // The exception message becomes ErrorMsg, and the Error result is later stored
                    // as Rejected.
                    result.Add(lead.ID, new LEAPAPISendResult { Result = LEAPAPISendResultType.Error, ErrorMsg = ex.Message });

                    _logger.LogError(ex, $"Error updating LEAP lead {lead.ID} - Dealer {lead.IDDealer} - ContentData {lead.ContentData}");
                }

            }
            return result;
        }

        /// <summary>
        /// Returns the service's result array, or null when the list is empty, when no lead could
        /// be mapped, or when the SOAP call fails.
        /// </summary>
        private EsitoDws[] SendToELVEDOR(IList<FormLead> leads)
        {
            EsitoDws[] esiti = null;
            List<LeadDws> leadDws = new List<LeadDws>();

            // A null or empty list returns null without touching the network.
            if (leads != null && leads.Count > 0)
            {
                foreach (var lead in leads)
                {
                    // A lead whose mapping throws is logged and left out of the batch. It stays in
                    // the caller's list, so it is still sent to LEAP.
                    try
                    {
                        //Per 29600 Assogiare il codice dealer 12600
                        if (lead.IDDealer == 29600)
                        {
                            lead.IDDealer = 12600;
                        }

                        if (lead.IDDealer == 63000)
                        {
                            lead.IDDealer = 63010;
                        }

                        if (lead.IDDealer == 37700)
                        {
                            lead.IDDealer = 43700;
                        }

                        //fix richiesta Whatsapp dealer
                        if (lead.IDDealer == 10500)
                        {
                            lead.IDDealer = 10510;
                        }

                        var leadELVEDOR = MapToLeadDWS(lead);
                        // The string is built only for the debug log line below.
                        var strELVEDOR = leadELVEDOR.ELVEDOR_LeadDws_ToString();

                        _logger.LogDebug("LeadDWS: {0}", strELVEDOR);

                        leadDws.Add(leadELVEDOR);
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex, $"Error mapping lead {lead} to dto for ELVEDOR");
                    }
                }
                try
                {
                    // An endpoint starting with "https" gets Transport security, meaning TLS. Any
                    // other scheme gets no security.
                    BasicHttpBinding binding = new BasicHttpBinding(_endpoint.StartsWith("https") ? BasicHttpSecurityMode.Transport : BasicHttpSecurityMode.None);
                    EndpointAddress endPointAddress = new EndpointAddress(_endpoint);
                    // A fresh client with its own binding is built for every batch.
                    FordCrmSoapClient client = new FordCrmSoapClient(binding, endPointAddress);
                    // When every mapping failed, no call is made and esiti stays null, so the
                    // caller skips LEAP.
                    if (leadDws.Count > 0)
                    {
                        // All mapped leads go in one call, so the result array covers the whole
                        // batch at once.
                        esiti = client.getDatiDws(leadDws.ToArray());

                    }
                }
                catch (Exception exp)
                {
                    // Network and SOAP faults are only logged. The null return leaves the leads in
                    // Processing until a later run picks them up.
                    _logger.LogError(exp, "Error sending leads to ELVEDOR");
                }
            }
            return esiti;
        }

        /// <summary>
        /// Opens a separate SMTP session per lead and returns one EsitoEmail per lead whose
        /// processing got as far as recording a result. Each stage runs only while esito is still
        /// OK, and failure messages pile up in one builder.
        /// </summary>
        private List<EsitoEmail> SendEmail(IList<FormLead> leads)
        {
            List<EsitoEmail> esitiEmail = new List<EsitoEmail>();
            if (leads != null && leads.Count > 0)
            {
                foreach (var lead in leads)
                {
                    // Starts at OK. Connection, authentication, recipient and send failures move
                    // it to KO, meaning retry later, or STOP, meaning give up.
                    esito esito = esito.OK;
                    try
                    {
                        StringBuilder strb = new StringBuilder();

                        using (var client = new SmtpClient())
                        {
                            if (esito == esito.OK)
                            {
                                try
                                {
                                    // This MailKit overload takes a boolean for SSL on connect.
                                    // Every failure here is caught and sets KO.
                                    client.Connect(_emailOptions.smtp, _emailOptions.port, _emailOptions.ssl);
                                }
                                catch (SmtpCommandException ex)
                                {
                                    esito = esito.KO;
                                    strb.Append($" Error trying to connect:{ex.Message} StatusCode: {ex.StatusCode.ToString()}");
                                    _logger.LogError(ex, "LEADTOEMAIL Error trying to connect:" + ex.Message);
                                    _logger.LogError(ex, $"\tStatusCode: {ex.StatusCode.ToString()}");
                                }
                                catch (SmtpProtocolException ex)
                                {
                                    esito = esito.KO;
                                    strb.Append($" Protocol error while trying to connect:" + ex.Message);
                                    _logger.LogError(ex, "LEADTOEMAIL Protocol error while trying to connect:" + ex.Message);
                                }
                                catch (Exception ex)
                                {
                                    esito = esito.KO;
                                    strb.Append($" Error trying to connect:" + ex.Message);
                                    _logger.LogError(ex, "LEADTOEMAIL Error trying to connect:" + ex.Message);
                                }
                            }

                            // Authentication is attempted only when it is configured and the
                            // server advertises AUTH. Otherwise the message is sent without
                            // logging in.
                            if (esito == esito.OK
                                && _emailOptions.autentication
                                && client.Capabilities.HasFlag(SmtpCapabilities.Authentication))
                            {
                                try
                                {
                                    client.Authenticate(_emailOptions.user, _emailOptions.password);
                                }

                                catch (AuthenticationException ex)
                                {
                                    esito = esito.KO;
                                    strb.Append($" Invalid user name or password.");
                                    _logger.LogError(ex, "LEADTOEMAIL Invalid user name or password.");
                                }

                                catch (SmtpCommandException ex)
                                {
                                    esito = esito.KO;
                                    strb.Append($" Error trying to authenticate{ex.Message} StatusCode:{ex.StatusCode.ToString()}");

                                    _logger.LogError(ex, "LEADTOEMAIL Error trying to authenticate" + ex.Message);
                                    _logger.LogError(ex, $"\tStatusCode:{ex.StatusCode.ToString()}");
                                }
                                catch (SmtpProtocolException ex)
                                {
                                    esito = esito.KO;
                                    strb.Append($" Protocol error while trying to authenticate: {ex.Message}");
                                    _logger.LogError(ex, "LEADTOEMAIL Protocol error while trying to authenticate: " + ex.Message);

                                }

                            }
                            if (esito == esito.OK)
                            {
                                MimeMessage message;

                                // Crea il messaggio
                                message = new MimeMessage();

                                // Aggiungi un elemento From all'oggetto creato
                                // Il nome non è obbligatorio
                                message.From.Add(new MailboxAddress(_emailOptions.nameFrom, _emailOptions.mailFrom));

                                List<MailboxAddress> recipients = new List<MailboxAddress>();
                                // In test mode the only recipient is EmailForTest. If it does not
                                // parse, the list stays empty and the lead becomes KO.
                                if (_emailOptions.TestEmail && !string.IsNullOrEmpty(_emailOptions.EmailForTest))
                                {
                                    try
                                    {
                                        var mailbox = MailboxAddress.Parse(_emailOptions.EmailForTest);
                                        recipients.Add(mailbox);
                                    }
                                    catch
                                    {
                                        //email not valid
                                    }
                                }
                                else
                                {
                                    if (!string.IsNullOrEmpty(lead.Recipients))
                                    {
                                        foreach (var mail in lead.Recipients.Split(';'))
                                        {
                                            try
                                            {
                                                var mailbox = MailboxAddress.Parse(mail.Trim());
                                                recipients.Add(mailbox);
                                            }
                                            catch
                                            {
                                                //email not valid
                                            }
                                        }
                                    }
                                }

                                // No usable address gives KO, which is stored as Undelivered and
                                // tried again on the next cycle.
                                if (recipients.Count <= 0)
                                {
                                    esito = esito.KO;
                                    strb.Append("Error sending message: empty or not valid recipients");
                                }

                                try
                                {
                                    if (esito == esito.OK)
                                    {
                                        message.To.AddRange(recipients);

                                        var builder = new BodyBuilder();
                                        // ContentData is parsed again here, separately from the
                                        // parse done by GetLeadsMarkedAsSendDirectToDealer.
                                        var dataLead = FormLeadContentData.BuildFromJson(lead.ContentData);
                                        var textBody = ConvertDataInEmailText(dataLead, lead.Url);

                                        // The subject is a fixed prefix followed by the campaign
                                        // subject for the lead's category.
                                        message.Subject = "Dealer Web Sites Ford - " + MapCampaigns((FormLeadCategory)lead.CategoryID).Subject;

                                        builder.HtmlBody = textBody ?? "";

                                        message.Body = builder.ToMessageBody();

                                        client.Send(message);
                                    }
                                }
                                catch (SmtpCommandException ex)
                                {
                                    esito = esito.KO;
                                    strb.Append($"Error sending message: {ex.Message}- StatusCode: {ex.StatusCode.ToString()}");
                                    _logger.LogError(ex, "Error sending message: " + ex.Message);
                                    _logger.LogError(ex, $"\tStatusCode: {ex.StatusCode.ToString()}");
                                    // A server-side command error starts as KO. A refused
                                    // recipient, sender or message turns it into STOP.
                                    switch (ex.ErrorCode)
                                    {
                                        case SmtpErrorCode.RecipientNotAccepted:
                                            esito = esito.STOP;
                                            strb.Append($" Recipient not accepted: " + ex.Mailbox?.ToString());
                                            _logger.LogError(ex, "LEADTOEMAIL STOP\tRecipient not accepted: " + ex.Mailbox?.ToString());
                                            break;
                                        case SmtpErrorCode.SenderNotAccepted:
                                            esito = esito.STOP;
                                            strb.Append($" Sender not accepted: " + ex.Mailbox?.ToString());
                                            _logger.LogError(ex, "LEADTOEMAIL STOP\tSender not accepted: " + ex.Mailbox?.ToString());
                                            break;
                                        case SmtpErrorCode.MessageNotAccepted:
                                            esito = esito.STOP;
                                            strb.Append($" Message not accepted.");
                                            _logger.LogError(ex, "LEADTOEMAIL STOP\tMessage not accepted.");
                                            break;
                                    }
                                    // This switch runs after the first one, so it has the last
                                    // word. For example, MessageNotAccepted with status
                                    // InsufficientStorage ends as KO, while RecipientNotAccepted
                                    // with MailboxUnavailable stays STOP.
                                    switch (ex.StatusCode)
                                    {
                                        case SmtpStatusCode.InsufficientStorage:

                                            strb.Append($"error mailbox insufficient storage - {ex.Message}");
                                            _logger.LogError(ex, $"LEADTOEMAIL KO\t error mailbox insufficient storage {ex.Message}");
                                            esito = esito.KO;
                                            //lasciare Ritento invio in futuro
                                            break;
                                        case SmtpStatusCode.MailboxUnavailable:
                                            strb.Append($" error mailbox unavailable {ex.Message}");
                                            _logger.LogError(ex, $"LEADTOEMAIL STOP\t error mailbox unavailable {ex.Message}");
                                            esito = esito.STOP;
                                            break;

                                    }

                                }
                                catch (SmtpProtocolException ex)
                                {
                                    // A protocol-level failure during sending is treated as
                                    // temporary and marked KO.
                                    esito = esito.KO;
                                    strb.Append($" Protocol error while sending message: {ex.Message}");
                                    _logger.LogError(ex, $"LEADTOEMAIL KO Protocol error while sending message: {ex.Message}");
                                }
                                catch (Exception ex)
                                {
                                    // Any other failure in this block becomes STOP, unlike connect
                                    // failures, which become KO. A ContentData parse error thrown
                                    // by BuildFromJson ends up here, so that lead is Rejected.
                                    esito = esito.STOP;
                                    strb.Append($" Generic error while sending message: {ex.Message}");
                                    _logger.LogError(ex, $"LEADTOEMAIL STOP Generic error while sending message: {ex.Message}");
                                }
                            }
                            // The result is recorded before disconnecting, so an error thrown by
                            // Disconnect and caught by the outer handler does not lose it.
                            esitiEmail.Add(new EsitoEmail
                            {
                                id = lead.ID.ToString(),
                                Esito = esito,
                                Errore = new ErrorDetail
                                {
                                    DateTime = DateTime.Now,
                                    msg = strb.ToString()
                                }
                            });
                            // Passing true sends QUIT before the connection is closed.
                            client.Disconnect(true);
                        }
                    }
                    catch (Exception ex)
                    {

                        // Exceptions that reach this handler leave the lead with no EsitoEmail, so
                        // its status is not updated and it stays Processing.
                        _logger.LogError(ex, $"LEADTOEMAIL Item leads {lead.Sender}-{lead.IDDealer}-{lead.Url}  - Error while sending message: " + ex.Message);
                    }

                }
            }
            return esitiEmail;
        }

        /// <summary>
        /// Builds the HTML body as "Label: value&lt;br&gt;" lines in a fixed order, skipping blank
        /// fields, and HTML-encodes every value. For example, note "A&lt;B" becomes "Messaggio:
        /// A&amp;lt;B&lt;br&gt;". A lead with no filled fields and no URL gives an empty string.
        /// </summary>
        private string ConvertDataInEmailText(FormLeadContentData data, string url)
        {
            StringBuilder stb = new StringBuilder();

            if (!string.IsNullOrWhiteSpace(data.nome))
            {
                stb.Append("Nome: " + HtmlText(data.nome)).Append("<br>"); ;
            }
            if (!string.IsNullOrWhiteSpace(data.cognome))
            {
                stb.Append("Cognome: " + HtmlText(data.cognome)).Append("<br>"); ;
            }
            if (!string.IsNullOrWhiteSpace(data.email))
            {
                stb.Append("Email: " + HtmlText(data.email)).Append("<br>"); ;
            }
            if (!string.IsNullOrWhiteSpace(data.telefono))
            {
                stb.Append("Telefono: " + HtmlText(data.telefono)).Append("<br>"); ;
            }
            if (!string.IsNullOrWhiteSpace(data.cap))
            {
                stb.Append("Cap: " + HtmlText(data.cap)).Append("<br>"); ;
            }
            if (!string.IsNullOrWhiteSpace(data.note))
            {
                stb.Append("Messaggio: " + HtmlText(data.note)).Append("<br>"); ;
            }


            if (!string.IsNullOrWhiteSpace(data.modello_interesse))
            {
                stb.Append("Modello di interesse: " + HtmlText(data.modello_interesse)).Append("<br>"); ;
            }

            if (!string.IsNullOrWhiteSpace(data.veicolo_posseduto_brand))
            {
                stb.Append("Marca veicolo posseduto: " + HtmlText(data.veicolo_posseduto_brand)).Append("<br>"); ;
            }
            if (!string.IsNullOrWhiteSpace(data.veicolo_posseduto_modello))
            {
                stb.Append("Modello veicolo posseduto: " + HtmlText(data.veicolo_posseduto_modello)).Append("<br>"); ;
            }
            if (!string.IsNullOrWhiteSpace(data.veicolo_posseduto_km))
            {
                // The mileage goes through ToCustomNumeric before printing. A null result is
                // encoded as an empty string, which leaves the label with no value.
                stb.Append("Chilometraggio veicolo posseduto: " + HtmlText(data.veicolo_posseduto_km.ToCustomNumeric()?.ToString())).Append("<br>"); ;
            }
            if (!string.IsNullOrWhiteSpace(data.veicolo_posseduto_anno))
            {
                stb.Append("Anno veicolo posseduto: " + HtmlText(data.veicolo_posseduto_anno)).Append("<br>"); ;
            }




            if (!string.IsNullOrWhiteSpace(data.usato_brand))
            {
                stb.Append("Marca usato: " + HtmlText(data.usato_brand)).Append("<br>"); ;
            }
            if (!string.IsNullOrWhiteSpace(data.usato_modello))
            {
                stb.Append("Modello usato: " + HtmlText(data.usato_modello)).Append("<br>"); ;
            }
            if (!string.IsNullOrWhiteSpace(data.usato_anno))
            {
                stb.Append("Anno usato: " + HtmlText(data.usato_anno)).Append("<br>"); ;
            }


            if (!string.IsNullOrWhiteSpace(data.preferenza_contatto))
            {
                stb.Append("Preferenza contatto: " + HtmlText(data.preferenza_contatto)).Append("<br>"); ;
            }
            if (!string.IsNullOrWhiteSpace(data.preferenza_data))
            {
                stb.Append("Preferenza data: " + HtmlText(string.Format("{0:dd/MM/yyyy}", data.preferenza_data))).Append("<br>"); ;
            }
            if (!string.IsNullOrWhiteSpace(data.preferenza_orario))
            {
                stb.Append("Preferenza orario: " + HtmlText(data.preferenza_orario)).Append("<br>"); ;
            }

            if (!string.IsNullOrWhiteSpace(data.privacy_mail))
            {
                stb.Append("Consenso Privacy Marketing Ford: " + HtmlText(data.privacy_mail)).Append("<br>"); ;
            }
            if (!string.IsNullOrWhiteSpace(data.privacy_telefono))
            {
                stb.Append("Consenso Privacy Marketing Dealer: " + HtmlText(data.privacy_telefono)).Append("<br>"); ;
            }

            // The link is always the last line and is encoded the same way as the field values.
            if (!string.IsNullOrWhiteSpace(url))
            {
                stb.Append("Link: " + HtmlText(url)).Append("<br>");
            }
            return stb.ToString();
        }

        private static string HtmlText(string value)
        {
            // Null becomes an empty string before encoding, so callers never get null back.
            // Characters such as <, >, & and quotes are turned into entities.
            return System.Net.WebUtility.HtmlEncode(value ?? "");
        }

        /// <summary>
        /// Parses each lead's ContentData and returns, in their original order, the leads whose
        /// SendDirectToDealer flag is set. It has no exception handler of its own, so a parse error
        /// propagates to SendUndeliveredLeadsToCRM.
        /// </summary>
        private List<FormLead> GetLeadsMarkedAsSendDirectToDealer(IList<FormLead> leads)
        {
            List<FormLead> leadDirectDealer = new List<FormLead>();

            foreach (var l in leads)
            {
                var data = FormLeadContentData.BuildFromJson(l.ContentData);
                if (data.SendDirectToDealer)
                {
                    leadDirectDealer.Add(l);
                }
            }
            return leadDirectDealer;
        }

        private LeadDws MapToLeadDWS(FormLead lead)
        {
            LeadDws newLead = new LeadDws();

            // All customer fields come from the JSON in ContentData, not from columns on FormLead.
            var data = FormLeadContentData.BuildFromJson(lead.ContentData);

            // The category decides the campaign code, the subchannel and the subject sent to
            // ELVEDOR.
            var campaign = MapCampaigns((FormLeadCategory)lead.CategoryID);
            newLead.id = lead.ID.ToString();
            newLead.dealer = lead.IDDealer.ToString();
            // Day-first with a 24-hour clock. The '/' in a custom format is replaced by the
            // current culture's date separator.
            newLead.lead_date = lead.RequestDate.ToString("dd/MM/yyyy HH:mm");
            newLead.campagna = campaign.IDCampaign;
            newLead.subject = campaign.Subject;
            newLead.lead_url = lead.Url;
            newLead.subchannel = campaign.IDSubChannel;
            // Fallbacks for missing values: the model of interest becomes "Vettura generica", and
            // first and last names are trimmed or become empty strings. Email, phone and note are
            // passed through and may be null.
            newLead.modello_interesse = (data.modello_interesse?.Trim()) ?? "Vettura generica";
            newLead.nome = (data.nome?.Trim()) ?? "";
            newLead.cognome = (data.cognome?.Trim()) ?? "";
            newLead.email = data.email;
            newLead.telefono = data.telefono;
            newLead.note = data.note;

            newLead.usato_anno = data.usato_anno ?? "";
            newLead.usato_brand = data.usato_brand ?? "";
            newLead.usato_modello = data.usato_modello ?? "";
            newLead.usato_vin = data.usato_vin ?? "";
            newLead.cap = data.cap ?? "";
            newLead.comune = data.comune ?? "";
            newLead.provincia = data.provincia ?? "";

            newLead.preferenza_contatto = data.preferenza_contatto ?? "";
            newLead.preferenza_data = data.preferenza_data ?? "";
            newLead.preferenza_orario = data.preferenza_orario ?? "";

            // The service consent is always "si", while marketing and SMS consent are always "no".
            newLead.privacy_servizio = "si";
            // Mail and phone consent default to "no" when absent. Any other value is passed
            // through exactly as it was stored.
            newLead.privacy_mail = data.privacy_mail ?? "no";
            newLead.privacy_telefono = data.privacy_telefono ?? "no";
            newLead.privacy_marketing = "no";
            // Postal consent is "si" only when the stored value is "si" or "acconsento" in any
            // letter case. For example, "Acconsento" gives "si", and "yes" or an empty value gives
            // "no".
            newLead.privacy_postale = (!string.IsNullOrEmpty(data.privacy_postale) && (data.privacy_postale.ToLower() == "si" || data.privacy_postale.ToLower() == "acconsento")) ? "si" : "no";
            newLead.privacy_sms = "no";



            newLead.veicolo_posseduto_anno = data.veicolo_posseduto_anno ?? "";
            newLead.veicolo_posseduto_brand = data.veicolo_posseduto_brand ?? "";
            newLead.veicolo_posseduto_km = data.veicolo_posseduto_km ?? "";
            newLead.veicolo_posseduto_modello = data.veicolo_posseduto_modello ?? "";

            //sottocampagne
            newLead.SubCampaign = new TorreRio.FordCRMService.SubCampaignInfo();
            // The subcampaign reuses the lead's string ID as its own ID.
            newLead.SubCampaign.id = newLead.id;

            // With no campaign_parameters the array sent is empty, not null.
            List<ChiaveValore> coppieChiaveValore = new List<ChiaveValore>();
            try
            {
                if (data.campaign_parameters != null)
                {
                    foreach (var p in data.campaign_parameters)
                    {
                        coppieChiaveValore.Add(new ChiaveValore
                        {
                            key = p.Key,
                            value = p.Value
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                // Pairs added before the failure are kept, so ELVEDOR may receive only part of the
                // parameter list.
                _logger.LogError(ex, "Error sending SubCampaign parameters to ELVEDOR");
            }

            // Always assigned, even after an enumeration error.
            newLead.SubCampaign.CoppieChiaveValore = coppieChiaveValore.ToArray();

            return newLead;
        }



        /// <summary>
        /// Maps a category to its campaign code, subchannel and subject, used both for ELVEDOR and
        /// for email subjects. Each call builds a new object. Every case uses subchannel "12"
        /// except Skoda_Preventivo_Nuovo, which uses "11".
        /// </summary>
        private FormLeadFordCampaigns MapCampaigns(FormLeadCategory category)
        {
            switch (category)
            {
                case FormLeadCategory.Preventivo_Usato:
                    return new FormLeadFordCampaigns
                    {
                        IDCampaign = "68",
                        IDSubChannel = "12",
                        Subject = "Preventivo Usato"
                    };

                case FormLeadCategory.Preventivo_Nuovo:
                    return new FormLeadFordCampaigns
                    {
                        IDCampaign = "67",
                        IDSubChannel = "12",
                        Subject = "Preventivo Nuovo"
                    };

                case FormLeadCategory.Test_Drive_Usato:
                    return new FormLeadFordCampaigns
                    {
                        IDCampaign = "66",
                        IDSubChannel = "12",
                        Subject = "Test Drive Usato"
                    };

                case FormLeadCategory.Test_Drive_Nuovo:
                    return new FormLeadFordCampaigns
                    {
                        IDCampaign = "65",
                        IDSubChannel = "12",
                        Subject = "Test Drive Nuovo"
                    };

                case FormLeadCategory.Richiesta_Finanziamento_Usato:
                    return new FormLeadFordCampaigns
                    {
                        IDCampaign = "70",
                        IDSubChannel = "12",
                        Subject = "Richiesta Finanziamento Usato"
                    };
                case FormLeadCategory.Richiesta_Finanziamento_Nuovo:
                    return new FormLeadFordCampaigns
                    {
                        IDCampaign = "69",
                        IDSubChannel = "12",
                        Subject = "Richiesta Finanziamento Nuovo"
                    };
                case FormLeadCategory.Richiesta_Permuta_Usato:
                    return new FormLeadFordCampaigns
                    {
                        IDCampaign = "77",
                        IDSubChannel = "12",
                        Subject = "Permuta Usato"
                    };
                case FormLeadCategory.Richiesta_Permuta_Nuovo:
                    return new FormLeadFordCampaigns
                    {
                        IDCampaign = "76",
                        IDSubChannel = "12",
                        Subject = "Permuta Nuovo"
                    };
                case FormLeadCategory.Incentivi:
                    return new FormLeadFordCampaigns
                    {
                        IDCampaign = "2206",
                        IDSubChannel = "12",
                        Subject = "Incentivi regionali"
                    };
                case FormLeadCategory.Assistenza_Tagliando:
                    return new FormLeadFordCampaigns
                    {
                        IDCampaign = "71",
                        IDSubChannel = "12",
                        Subject = "Assistenza Tagliando"
                    };
                case FormLeadCategory.Assistenza_Officina:
                    return new FormLeadFordCampaigns
                    {
                        IDCampaign = "72",
                        IDSubChannel = "12",
                        Subject = "Assistenza Officina"
                    };
                case FormLeadCategory.Assistenza_Carrozzeria:
                    return new FormLeadFordCampaigns
                    {
                        IDCampaign = "73",
                        IDSubChannel = "12",
                        Subject = "Assistenza Carrozzeria"
                    };
                case FormLeadCategory.Assistenza_Revisione:
                    return new FormLeadFordCampaigns
                    {
                        IDCampaign = "74",
                        IDSubChannel = "12",
                        Subject = "Assistenza Revisione"
                    };
                case FormLeadCategory.Generico:
                    return new FormLeadFordCampaigns
                    {
                        IDCampaign = "75",
                        IDSubChannel = "12",
                        Subject = "Contatto Generico"
                    };

                case FormLeadCategory.Skoda_Preventivo_Nuovo:
                    return new FormLeadFordCampaigns
                    {
                        IDCampaign = "2178",
                        IDSubChannel = "11",
                        Subject = "Preventivo Nuovo"
                    };

                case FormLeadCategory.Concorso:
                    return new FormLeadFordCampaigns
                    {
                        IDCampaign = "2377",
                        IDSubChannel = "12",
                        Subject = "Concorso"
                    };

                case FormLeadCategory.RoadShow_Mustang_Mache:
                    return new FormLeadFordCampaigns
                    {
                        IDCampaign = "2395",
                        IDSubChannel = "12",
                        Subject = "RoadShow Mustang Mach-E"
                    };

                case FormLeadCategory.Richiesta_TDR_MachE:
                    return new FormLeadFordCampaigns
                    {
                        IDCampaign = "2489",
                        IDSubChannel = "12",
                        Subject = "Richiesta TDR Mach-E (DWS)"
                    };

                case FormLeadCategory.Preventivo_Usato_Ford_Approved:
                    return new FormLeadFordCampaigns
                    {
                        IDCampaign = "2416",
                        IDSubChannel = "12",
                        Subject = "Preventivo Usato Ford Approved"
                    };


                case FormLeadCategory.Test_Drive_Usato_Ford_Approved:
                    return new FormLeadFordCampaigns
                    {
                        IDCampaign = "2417",
                        IDSubChannel = "12",
                        Subject = "Test Drive Usato Ford Approved"
                    };

                case FormLeadCategory.Richiesta_Finanziamento_Usato_Ford_Approved:
                    return new FormLeadFordCampaigns
                    {
                        IDCampaign = "2418",
                        IDSubChannel = "12",
                        Subject = "Richiesta Finanziamento Usato Ford Approved"
                    };
                case FormLeadCategory.Richiesta_Permuta_Usato_Ford_Approved:
                    return new FormLeadFordCampaigns
                    {
                        IDCampaign = "2419",
                        IDSubChannel = "12",
                        Subject = "Permuta Usato Ford Approved"
                    };
                case FormLeadCategory.Kuga_FastEnd_Extra:
                    return new FormLeadFordCampaigns
                    {
                        IDCampaign = "2433",
                        IDSubChannel = "12",
                        Subject = "Kuga Fast End Extra"
                    };

                case FormLeadCategory.Assistenza_Tagliando_hidden_page:
                    return new FormLeadFordCampaigns
                    {
                        IDCampaign = "2475",
                        IDSubChannel = "12",
                        Subject = "Assistenza Tagliando (hidden page)"
                    };
                case FormLeadCategory.Assistenza_Officina_hidden_page:
                    return new FormLeadFordCampaigns
                    {
                        IDCampaign = "2476",
                        IDSubChannel = "12",
                        Subject = "Assistenza Officina (hidden page)"
                    };
                // This category reuses campaign "73", the same code as Assistenza_Carrozzeria, and
                // differs from it only in subject.
                case FormLeadCategory.Assistenza_Carrozzeria_hidden_page:
                    return new FormLeadFordCampaigns
                    {
                        IDCampaign = "73",
                        IDSubChannel = "12",
                        Subject = "Assistenza Carrozzeria (hidden page)"
                    };
                case FormLeadCategory.Assistenza_Revisione_hidden_page:
                    return new FormLeadFordCampaigns
                    {
                        IDCampaign = "2477",
                        IDSubChannel = "12",
                        Subject = "Assistenza Revisione (hidden page)"
                    };
                case FormLeadCategory.Ford_Business_Partita_IVA:
                    return new FormLeadFordCampaigns
                    {
                        IDCampaign = "3556",
                        IDSubChannel = "12",
                        Subject = "Campagna Business Partita IVA"
                    };
                case FormLeadCategory.FordPro_Assistenza_Big:
                    return new FormLeadFordCampaigns
                    {
                        IDCampaign = "3515",
                        IDSubChannel = "12",
                        Subject = "FordPro Assistenza Big"
                    };
                case FormLeadCategory.FordPro_Assistenza_Small:
                    return new FormLeadFordCampaigns
                    {
                        IDCampaign = "3520",
                        IDSubChannel = "12",
                        Subject = "FordPro Assistenza Small"
                    };
                case FormLeadCategory.FordPro_Charging_Big:
                    return new FormLeadFordCampaigns
                    {
                        IDCampaign = "3517",
                        IDSubChannel = "12",
                        Subject = "FordPro Charging Big"
                    };
                case FormLeadCategory.FordPro_Charging_Small:
                    return new FormLeadFordCampaigns
                    {
                        IDCampaign = "3522",
                        IDSubChannel = "12",
                        Subject = "FordPro Charging Small"
                    };
                case FormLeadCategory.FordPro_FleetSolutions_Big:
                    return new FormLeadFordCampaigns
                    {
                        IDCampaign = "3518",
                        IDSubChannel = "12",
                        Subject = "FordPro Fleet Solutions Big"
                    };
                case FormLeadCategory.FordPro_FleetSolutions_Small:
                    return new FormLeadFordCampaigns
                    {
                        IDCampaign = "3523",
                        IDSubChannel = "12",
                        Subject = "FordPro Fleet Solutions Small"
                    };
                case FormLeadCategory.FordPro_Software_Big:
                    return new FormLeadFordCampaigns
                    {
                        IDCampaign = "3516",
                        IDSubChannel = "12",
                        Subject = "FordPro Software Big"
                    };
                case FormLeadCategory.FordPro_Software_Small:
                    return new FormLeadFordCampaigns
                    {
                        IDCampaign = "3521",
                        IDSubChannel = "12",
                        Subject = "FordPro Software Small"
                    };

                case FormLeadCategory.FordPro_Veicoli_Big:
                    return new FormLeadFordCampaigns
                    {
                        IDCampaign = "3514",
                        IDSubChannel = "12",
                        Subject = "FordPro Veicoli Big"
                    };
                case FormLeadCategory.FordPro_Veicoli_Small:
                    return new FormLeadFordCampaigns
                    {
                        IDCampaign = "3519",
                        IDSubChannel = "12",
                        Subject = "FordPro Veicoli Small"
                    };
                case FormLeadCategory.Transit_Custom_Design_esterni:
                    return new FormLeadFordCampaigns
                    {
                        IDCampaign = "3541",
                        IDSubChannel = "12",
                        Subject = "Transit Custom Design esterni"
                    };
                case FormLeadCategory.Transit_Custom_Design_interni:
                    return new FormLeadFordCampaigns
                    {
                        IDCampaign = "3542",
                        IDSubChannel = "12",
                        Subject = "Transit Custom Design interni"
                    };
                case FormLeadCategory.ETransit_Minisito_Custom:
                    return new FormLeadFordCampaigns
                    {
                        IDCampaign = "3545",
                        IDSubChannel = "12",
                        Subject = "E-Transit Minisito Custom"
                    };

                case FormLeadCategory.Transit_Custom_Specifiche_tecniche:
                    return new FormLeadFordCampaigns
                    {
                        IDCampaign = "3544",
                        IDSubChannel = "12",
                        Subject = "Transit Custom Specifiche tecniche"
                    };

                case FormLeadCategory.Transit_Custom_Tecnologia:
                    return new FormLeadFordCampaigns
                    {
                        IDCampaign = "3543",
                        IDSubChannel = "12",
                        Subject = "Transit Custom Tecnologia"
                    };
                case FormLeadCategory.Transit_Custom_Offerte:
                    return new FormLeadFordCampaigns
                    {
                        IDCampaign = "3547",
                        IDSubChannel = "12",
                        Subject = "Transit Custom Offerte"
                    };
                // Any category without its own case falls back to the same values as Generico.
                // This includes the raw category numbers that SendToLEAP excludes.
                default:
                    return new FormLeadFordCampaigns
                    {
                        IDCampaign = "75",
                        IDSubChannel = "12",
                        Subject = "Contatto Generico"
                    };

            }

        }

    }
}
