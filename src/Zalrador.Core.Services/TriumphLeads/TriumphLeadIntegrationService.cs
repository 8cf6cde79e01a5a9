/*
 * Stores incoming web form leads and later delivers the undelivered ones as HTML email over SMTP,
 * writing each lead's outcome back to the store. QueueLeadInfo may redirect a lead before
 * inserting it. SendUndeliveredLeads reads a batch and gets one EsitoEmail per lead, either
 * invented in simulate mode or produced by SendEmail. It then turns each result into a Delivered,
 * NotDelivered or NotDeliveredStop update. SendEmail picks the body builder from the raw
 * ContentData, and for three dealer IDs it appends a filled copy of the XML template, hidden
 * inside an HTML comment. Html and XmlString escape every user value before it goes into the HTML
 * or the XML.
 */
using MailKit;
using MailKit.Net.Smtp;
using MailKit.Security;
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
using System.Net;
using System.Text;

namespace Zalrador.Core.Services.TriumphLeads
{
    /// <summary>
    /// Holds only the injected options, provider and logger, plus the XML template, and no method
    /// reassigns any of them after construction.
    /// </summary>
    public class TriumphLeadIntegrationService : IFormLeadTriumphIntegrationService
    {
        IFormLeadsProvider _formLeadsProvider;
        ILogger<TriumphLeadIntegrationService> _logger;
        /// <summary>
        /// Source of the SMTP host, port, ssl setting, credentials, sender name and address, and
        /// the TestEmail switch used by QueueLeadInfo.
        /// </summary>
        EmailOptions _options;

        /// <summary>
        /// Filled by ConvertDataToLeadSparkXml with string.Replace, which replaces every
        /// occurrence, so {time} puts the same timestamp into both time_creation and time_assign.
        /// The CRLF separators are removed before filling, so the finished XML is a single line.
        /// </summary>
        private string _LeadSparkXmlDataTemplate = "<?xml version='1.0' encoding='utf-8'?><lead><vehicle><idlead>{idlead}</idlead><time_creation>{time}</time_creation>\r\n<time_assign>{time}</time_assign>\r\n<channel>web</channel>\r\n<type>W</type>\r\n<origin>{sitedomain}</origin>\r\n<originDetail></originDetail>\r\n<originCampaign></originCampaign>\r\n<link>{urlreferrer}</link>\r\n<idvehicle></idvehicle>\r\n<plate></plate>\r\n<location></location>\r\n<brand>{brand}</brand>\r\n<model></model>\r\n<version>{version}</version>\r\n<registration_date></registration_date>\r\n<km></km>\r\n<price></price>\r\n<currency></currency>\r\n<fuel></fuel>\r\n<power></power>\r\n<trasmission></trasmission>\r\n<color_ext></color_ext>\r\n<interior></interior>\r\n<type_vehicle></type_vehicle>\r\n<contact_type>Preventivo</contact_type>\r\n<contacttypedetail></contacttypedetail>\r\n<vehicleinbrand></vehicleinbrand>\r\n<vehicleinmodel></vehicleinmodel>\r\n<vehicleinplate></vehicleinplate>\r\n<vehicleinyear></vehicleinyear>\r\n<vehicleinfuel></vehicleinfuel>\r\n<vehicleinkm_mile></vehicleinkm_mile>\r\n<branch></branch>\r\n</vehicle>\r\n<customer>\r\n<type_customer>P</type_customer>\r\n<name>{name}</name>\r\n<lastname>{surname}</lastname>\r\n<company></company>\r\n<lastname_name_company></lastname_name_company>\r\n<email>{email}</email>\r\n<tel>{tel}</tel>\r\n<city>{city}</city>\r\n<zip_code>{zip_code}</zip_code>\r\n<message>{message}</message>\r\n<privacy_tratt_dati>1</privacy_tratt_dati>\r\n<privacy_cess_terzi></privacy_cess_terzi>\r\n<privacy_mkt_all>{privacy_mkt}</privacy_mkt_all>\r\n<privacy_mkt_email></privacy_mkt_email>\r\n<privacy_mkt_call></privacy_mkt_call>\r\n<privacy_mkt_sms></privacy_mkt_sms>\r\n<privacy_custom1></privacy_custom1>\r\n<privacy_custom2></privacy_custom2>\r\n<privacy_custom3></privacy_custom3>\r\n</customer>\r\n<dealer>\r\n<dealer_id></dealer_id>\r\n<dealer_name></dealer_name>\r\n<dealer_location></dealer_location>\r\n<salesman></salesman>\r\n</dealer>\r\n</lead>\r\n";

        public TriumphLeadIntegrationService(IOptionsSnapshot<EmailOptions> options, IFormLeadsProvider formLeadsProvider, ILogger<TriumphLeadIntegrationService> logger)
        {
            // The options value is read once here, so this instance keeps the settings it was
            // built with for its whole lifetime.
            _options = options.Value;
            _formLeadsProvider = formLeadsProvider;
            _logger = logger;
        }

        /// <summary>
        /// Only inserts the lead; sending happens later in SendUndeliveredLeads, which picks up
        /// stored leads that are not yet delivered.
        /// </summary>
        public void QueueLeadInfo(FormLead lead)
        {
            try
            {
                // Outside test-email mode, a lead whose Sender contains the checked domain is sent
                // back to its own sender and given IDDealer 5555. That ID is one of the three that
                // make SendEmail append the XML block.
                if (_options.TestEmail == false)
                {
                    if (lead.Sender != null && lead.Sender.Contains("@pelneria.it"))
                    {
                        lead.Recipients = lead.Sender;
                        lead.IDDealer = 5555;
                    }
                }

                // Runs for every lead, redirected or not, and gets the lead after any change made
                // above.
                _formLeadsProvider.InsertLead(lead);
            }
            catch (Exception err)
            {
                // Logs the lead through its ToString and rethrows, so the caller still sees the
                // insert failure.
                _logger.LogError(err, $"Error queuing lead {lead}");
                throw;
            }

        }

        /// <summary>
        /// take is passed to the provider as the batch size. With simulate set, no SMTP traffic
        /// happens and every lead read is marked Delivered.
        /// </summary>
        public void SendUndeliveredLeads(int take = 30, bool simulate = false)
        {

            IList<FormLead> leads = null;
            List<EsitoEmail> esiti = null;

            try
            {
                // A read failure is logged and swallowed, which leaves leads null, so the method
                // returns without sending or updating anything.
                leads = _formLeadsProvider.GetUndeliveredLeads(take);
            }
            catch (Exception err)
            {
                _logger.LogError(err, $"Error reading undelivered leads");
            }

            if (leads != null && leads.Count > 0)
            {
                if (simulate)
                {
                    esiti = new List<EsitoEmail>();
                    // Builds the results from an array copy of the list, giving one OK result per
                    // lead with an empty error message.
                    foreach (var item in leads.ToArray())
                    {

                        esiti.Add(new EsitoEmail() { id = item.ID.ToString(), Esito = esito.OK, Errore = new ErrorDetail() { DateTime = DateTime.Now, msg = "" } });
                    }
                }
                else
                {
                    esiti = SendEmail(leads);
                }

                // Each result's id is the lead ID turned into a string, and int.Parse turns it
                // back to find the record. All three statuses are stamped with the current local
                // time.
                if (esiti != null && esiti.Count > 0)
                {
                    foreach (var item in esiti)
                    {
                        try
                        {
                            switch (item.Esito)
                            {
                                // A successful send stores no error detail, so null is passed in
                                // place of the JSON.
                                case esito.OK:
                                    //Aggiorno il record del lead passato indicando la consegna della mail
                                    _formLeadsProvider.UpdateLeadDelivery(int.Parse(item.id), FormLeadDeliveryStatus.Delivered, null, DateTime.Now);
                                    break;
                                // KO is the retryable failure; the ErrorDetail, with its timestamp
                                // and the gathered messages, is stored as JSON.
                                case esito.KO:
                                    //Aggiorno il record del lead passato indicando il mancata consegna della mail
                                    _formLeadsProvider.UpdateLeadDelivery(int.Parse(item.id), FormLeadDeliveryStatus.NotDelivered, JsonConvert.SerializeObject(item.Errore), DateTime.Now);
                                    break;
                                // STOP is used for mailbox-level rejections and for unexpected
                                // exceptions in SendEmail, and it gets its own status apart from
                                // NotDelivered.
                                case esito.STOP:
                                    //Aggiorno il record del lead passato indicando il mancata consegna della mail con esito STOP
                                    _formLeadsProvider.UpdateLeadDelivery(int.Parse(item.id), FormLeadDeliveryStatus.NotDeliveredStop, JsonConvert.SerializeObject(item.Errore), DateTime.Now);
                                    break;
                                default:
                                    break;
                            }
                        }
                        catch (Exception err)
                        {
                            // Each update is wrapped on its own, so one failed update is logged
                            // and the remaining leads are still updated.
                            _logger.LogError(err, $"Error updating lead " + item.id + " after sent to CRM");
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Returns at most one result per lead and opens a new SMTP connection for each lead. A
        /// null or empty list gives an empty result list.
        /// </summary>
        private List<EsitoEmail> SendEmail(IList<FormLead> leads)
        {
            List<EsitoEmail> esiti = new List<EsitoEmail>();
            if (leads != null && leads.Count > 0)
            {
                foreach (var item in leads)
                {
                    // esito starts as OK, and each stage below runs only while it is still OK. A
                    // failed connect therefore skips authentication and sending, yet the lead
                    // still gets a KO result at the end of the using block.
                    esito esito = esito.OK;
                    try
                    {
                        // Collects the messages from every stage for this lead; they become the
                        // ErrorDetail msg stored for KO or STOP.
                        StringBuilder errore = new StringBuilder();

                        // Create a new SmtpClient 
                        using (var client = new SmtpClient())
                        {
                            #region Connessione al server smtp
                            if (esito == esito.OK)
                            {
                                try
                                {
                                    // Every exception type is caught here, so a connect failure
                                    // always gives KO and never reaches the outer catch.
                                    client.Connect(_options.smtp, _options.port, _options.ssl);
                                }
                                catch (SmtpCommandException ex)
                                {
                                    esito = esito.KO;
                                    errore.Append(" Error trying to connect:" + ex.Message + " StatusCode: " + ex.StatusCode.ToString());
                                    _logger.LogError(ex, "Error trying to connect:" + ex.Message);
                                    _logger.LogError(ex, "\tStatusCode: " + ex.StatusCode.ToString());
                                }
                                catch (SmtpProtocolException ex)
                                {
                                    esito = esito.KO;
                                    errore.Append(" Protocol error while trying to connect:" + ex.Message);
                                    _logger.LogError(ex, "Protocol error while trying to connect:" + ex.Message);
                                }
                                catch (Exception ex)
                                {
                                    esito = esito.KO;
                                    errore.Append(" Error trying to connect:" + ex.Message);
                                    _logger.LogError(ex, "Error trying to connect:" + ex.Message);
                                }
                            }
                            #endregion

                            #region Autenticazione al server smtp
                            if (esito == esito.OK)
                            {
                                // Authentication is tried only when the option is on and the
                                // server lists AUTH among its capabilities; otherwise sending goes
                                // ahead without it.
                                if (_options.autentication)
                                {
                                    // Note: only needed if the SMTP server requires authentication
                                    if (client.Capabilities.HasFlag(SmtpCapabilities.Authentication))
                                    {
                                        // Only three exception types are caught here; any other
                                        // exception from Authenticate goes to the outer catch,
                                        // which records the lead as STOP and not KO.
                                        try
                                        {
                                            // Insert the SMTP credentials 
                                            client.Authenticate(_options.user, _options.password);
                                        }
                                        catch (AuthenticationException ex)
                                        {
                                            esito = esito.KO;
                                            errore.Append(" Invalid user name or password.");
                                            _logger.LogError(ex, "Invalid user name or password.");
                                        }
                                        catch (SmtpCommandException ex)
                                        {
                                            esito = esito.KO;
                                            errore.Append(" Error trying to authenticate" + ex.Message + " StatusCode:" + ex.StatusCode.ToString());
                                            _logger.LogError(ex, "Error trying to authenticate" + ex.Message);
                                            _logger.LogError(ex, "\tStatusCode:" + ex.StatusCode.ToString());
                                        }
                                        catch (SmtpProtocolException ex)
                                        {
                                            esito = esito.KO;
                                            errore.Append(" Protocol error while trying to authenticate: " + ex.Message);
                                            _logger.LogError(ex, "Protocol error while trying to authenticate: " + ex.Message);
                                        }
                                    }
                                }
                            }
                            #endregion

                            #region Generazione e invio della mail
                            if (esito == esito.OK)
                            {
                                // Create a new MimeMessage and set its sender, recipients and subject
                                var message = new MimeMessage();

                                message.From.Add(new MailboxAddress(_options.nameFrom, _options.mailFrom));

                                // Recipients is split on ';' and each part is parsed. A null
                                // Recipients or a part Parse rejects throws out of this block, and
                                // the outer catch then records STOP for the lead.
                                List<MailboxAddress> address = item.Recipients.Split(';').Select(s => MailboxAddress.Parse(s)).ToList();
                                message.To.AddRange(address);

                                //Creating message body
                                BodyBuilder bodyBuilder = new BodyBuilder();
                                string body = "";
                                string lead_spark = "";
                                // The path is chosen by a plain substring test on the raw JSON.
                                // Any content containing "booking_" anywhere, even inside a value,
                                // is parsed as booking data.
                                if (item.ContentData.Contains("booking_"))
                                {
                                    var data = FormLeadTriumphBookingData.BuildFromJson(item.ContentData);
                                    body = ConvertDataInEmailText(data, item.Url);
                                    // Only dealers 5555, 26023 and 26049 get the XML block; for
                                    // the others lead_spark stays empty and nothing is appended.
                                    lead_spark = item.IDDealer == 5555 || item.IDDealer == 26023 || item.IDDealer == 26049 ? ConvertDataToLeadSparkXml(item, data) : "";
                                    message.Subject = "Triumph Dealer Web Site - Notifica Booking online";
                                }
                                else
                                {
                                    var data = FormLeadTriumphContentData.BuildFromJson(item.ContentData);
                                    body = ConvertDataInEmailText(data, item.Url);
                                    lead_spark = item.IDDealer == 5555 || item.IDDealer == 26023 || item.IDDealer == 26049 ? ConvertDataToLeadSparkXml(item, data) : "";
                                    // Contact form emails take their subject from the form data,
                                    // while booking emails use the fixed subject above.
                                    message.Subject = data.sobject_form;
                                }

                                // The XML goes inside an HTML comment after a line break, so it is
                                // carried in the body but not shown by a mail client.
                                lead_spark = !string.IsNullOrEmpty(lead_spark) ? "<br><!--" + lead_spark + "-->" : "";
                                bodyBuilder.HtmlBody = body + lead_spark;
                                message.Body = bodyBuilder.ToMessageBody();
                                //Invio della mail.
                                try
                                {
                                    // Only SmtpCommandException and SmtpProtocolException are
                                    // handled here; any other send failure goes to the outer catch
                                    // and becomes STOP.
                                    client.Send(message);
                                }
                                catch (SmtpCommandException ex)
                                {
                                    esito = esito.KO;
                                    errore.Append("Error sending message: " + ex.Message + "- StatusCode: " + ex.StatusCode.ToString());
                                    _logger.LogError(ex, "Error sending message: " + ex.Message);
                                    _logger.LogError(ex, "\tStatusCode: " + ex.StatusCode.ToString());

                                    // ErrorCode only adds detail to the message; the result stays
                                    // KO whatever the code.
                                    switch (ex.ErrorCode)
                                    {
                                        case SmtpErrorCode.RecipientNotAccepted:
                                            errore.Append(" Recipient not accepted: " + ex.Mailbox?.ToString());
                                            _logger.LogError(ex, "\tRecipient not accepted: " + ex.Mailbox?.ToString());
                                            break;
                                        case SmtpErrorCode.SenderNotAccepted:
                                            errore.Append(" Sender not accepted: " + ex.Mailbox?.ToString());
                                            _logger.LogError(ex, "\tSender not accepted: " + ex.Mailbox?.ToString());
                                            break;
                                        case SmtpErrorCode.MessageNotAccepted:
                                            errore.Append(" Message not accepted.");
                                            _logger.LogError(ex, "\tMessage not accepted.");
                                            break;
                                    }

                                    // A mailbox-unavailable or insufficient-storage status turns
                                    // the result into STOP; every other status code leaves it KO.
                                    switch (ex.StatusCode)
                                    {
                                        case SmtpStatusCode.MailboxUnavailable:
                                            errore.Append(" error mailbox unavailable " + ex.Message);
                                            _logger.LogError(ex, "\t error mailbox unavailable " + ex.Message);
                                            esito = esito.STOP;
                                            break;
                                        case SmtpStatusCode.InsufficientStorage:
                                            errore.Append("error mailbox insufficient storage - " + ex.Message);
                                            _logger.LogError(ex, "\t error mailbox insufficient storage " + ex.Message);
                                            esito = esito.STOP;
                                            break;
                                        default:
                                            break;
                                    }
                                }
                                catch (SmtpProtocolException ex)
                                {
                                    esito = esito.KO;
                                    errore.Append(" Protocol error while sending message: " + ex.Message);
                                    _logger.LogError(ex, "Protocol error while sending message: " + ex.Message);
                                }

                            }
                            #endregion

                            // Added inside the using block for every path that reaches here,
                            // successful or failed, just before the disconnect.
                            esiti.Add(new EsitoEmail() { id = item.ID.ToString(), Esito = esito, Errore = new ErrorDetail() { DateTime = DateTime.Now, msg = errore.ToString() } });

                            client.Disconnect(true);
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex, $"Item leads {item.Sender}-{item.IDDealer}-{item.Url}  - Error while sending message: " + ex.Message);
                        // The outer catch adds a STOP result only when this lead has none yet. For
                        // example, if Disconnect throws after the result above was added, the
                        // recorded outcome is kept and no duplicate is made.
                        if (!esiti.Any(e => e.id == item.ID.ToString()))
                        {
                            esiti.Add(new EsitoEmail() { id = item.ID.ToString(), Esito = esito.STOP, Errore = new ErrorDetail() { DateTime = DateTime.Now, msg = " Error while sending message: " + ex.Message } });
                        }
                    }

                }
            }
            // Leads whose processing threw are still included, through the outer catch, so each
            // lead in the input gets a result.
            return esiti;
        }

        /// <summary>
        /// Starts with a fixed notice line, then adds one "Label: value&lt;br&gt;" line for each
        /// field that is not null or whitespace, in a fixed order, with each value HTML-encoded.
        /// Sede comes last and has no trailing break.
        /// </summary>
        private string ConvertDataInEmailText(FormLeadTriumphContentData data, string url)
        {

            StringBuilder returnValue = new StringBuilder();
            returnValue.Append("Questa è una notifica automatica, non rispondere alla mail.").Append("<br>");

            if (!string.IsNullOrWhiteSpace(data.nome))
            {
                returnValue.Append("Nome: " + Html(data.nome)).Append("<br>");
            }
            if (!string.IsNullOrWhiteSpace(data.cognome))
            {
                returnValue.Append("Cognome: " + Html(data.cognome)).Append("<br>");
            }
            if (!string.IsNullOrWhiteSpace(data.email))
            {
                returnValue.Append("Email: " + Html(data.email)).Append("<br>");
            }
            if (!string.IsNullOrWhiteSpace(data.telefono))
            {
                returnValue.Append("Telefono: " + Html(data.telefono)).Append("<br>");
            }
            if (!string.IsNullOrWhiteSpace(data.modello_interesse))
            {
                returnValue.Append("Modello di interesse: " + Html(data.modello_interesse)).Append("<br>");
            }
            if (!string.IsNullOrWhiteSpace(data.versione_interesse))
            {
                returnValue.Append("Versione di interesse: " + Html(data.versione_interesse)).Append("<br>");
            }

            if (!string.IsNullOrWhiteSpace(data.preferenza_data))
            {
                returnValue.Append("Preferenza data: " + Html(string.Format("{0:dd/MM/yyyy}", data.preferenza_data))).Append("<br>");
            }

            if (!string.IsNullOrWhiteSpace(data.preferenza_orario))
            {
                returnValue.Append("Preferenza orario: " + Html(data.preferenza_orario)).Append("<br>");
            }

            if (!string.IsNullOrWhiteSpace(data.veicolo_posseduto_brand))
            {
                returnValue.Append("Marca veicolo possoduto: " + Html(data.veicolo_posseduto_brand)).Append("<br>");
            }

            if (!string.IsNullOrWhiteSpace(data.veicolo_posseduto_modello))
            {
                returnValue.Append("Modello veicolo possoduto: " + Html(data.veicolo_posseduto_modello)).Append("<br>");
            }

            if (!string.IsNullOrWhiteSpace(data.veicolo_posseduto_km))
            {
                returnValue.Append("Chilometraggio veicolo possoduto: " + Html(data.veicolo_posseduto_km.ToCustomNumeric())).Append("<br>");
            }

            if (!string.IsNullOrWhiteSpace(data.veicolo_posseduto_anno))
            {
                returnValue.Append("Anno veicolo possoduto: " + Html(data.veicolo_posseduto_anno)).Append("<br>");
            }

            if (!string.IsNullOrWhiteSpace(data.veicolo_posseduto_targa))
            {
                returnValue.Append("Targa veicolo possoduto: " + Html(data.veicolo_posseduto_targa)).Append("<br>");
            }

            if (!string.IsNullOrWhiteSpace(data.moto_sostitutiva))
            {
                returnValue.Append("Moto sostitutiva: " + Html(data.moto_sostitutiva)).Append("<br>");
            }

            if (!string.IsNullOrWhiteSpace(data.lavaggio))
            {
                returnValue.Append("Richiesta lavaggio: " + Html(data.lavaggio)).Append("<br>");
            }

            if (!string.IsNullOrWhiteSpace(data.finanziamento))
            {
                returnValue.Append("Richiesta finanziamento: " + Html(data.finanziamento)).Append("<br>");
            }

            if (!string.IsNullOrWhiteSpace(data.permuta))
            {
                returnValue.Append("Richiesta permuta: " + Html(data.permuta)).Append("<br>");
            }

            if (!string.IsNullOrWhiteSpace(data.testride))
            {
                returnValue.Append("Richiesta Test ride: " + Html(data.testride)).Append("<br>"); ;
            }

            // anticipo and nrate are only checked for null, not for blank text, and are turned
            // into strings before encoding.
            if (data.anticipo != null)
            {
                returnValue.Append("Anticipo: " + Html(data.anticipo.ToString())).Append("<br>");
            }

            if (data.nrate != null)
            {
                returnValue.Append("N° rate: " + Html(data.nrate.ToString())).Append("<br>");
            }

            if (!string.IsNullOrWhiteSpace(data.tipologia_interesse))
            {
                returnValue.Append("Tipologia: " + Html(data.tipologia_interesse)).Append("<br>");
            }

            if (!string.IsNullOrWhiteSpace(data.intervento_assistenza))
            {
                returnValue.Append("Tipo intervento: " + Html(data.intervento_assistenza)).Append("<br>");
            }

            if (!string.IsNullOrWhiteSpace(data.privacy_servizio))
            {
                returnValue.Append("Consenso Privacy servizio: " + Html(data.privacy_servizio)).Append("<br>");
            }

            if (!string.IsNullOrWhiteSpace(data.privacy_marketing))
            {
                returnValue.Append("Consenso Privacy marketing: " + Html(data.privacy_marketing)).Append("<br>");
            }

            if (!string.IsNullOrWhiteSpace(data.note))
            {
                returnValue.Append("Messaggio: " + Html(data.note)).Append("<br>");
            }

            if (!string.IsNullOrWhiteSpace(data.extra_note))
            {
                returnValue.Append("Note Aggiuntive: " + Html(data.extra_note)).Append("<br>");
            }

            // The link comes from the lead's own Url passed in by the caller, not from the form
            // data.
            if (!string.IsNullOrWhiteSpace(url))
            {
                returnValue.Append("Link: " + Html(url)).Append("<br>");
            }

            if (!string.IsNullOrWhiteSpace(data.sede))
            {
                returnValue.Append("Sede: " + Html(data.sede));
            }
            return returnValue.ToString();
        }
            
        /// <summary>
        /// Unlike the contact form body, every field is written even when empty. Html turns null
        /// into an empty string, so missing values show as blank labels. Address parts are joined
        /// with '-'.
        /// </summary>
        private string ConvertDataInEmailText(FormLeadTriumphBookingData data, string url)
        {
            string ret = $"<strong>Pagamento acconto su motoveicolo. Dati di acquisizione:</strong>" +
                $"<br/><br/><strong>Nome:</strong> {Html(data.booking_nome)}" +
                $"<br/><strong>Cognome:</strong> {Html(data.booking_cognome)}" +
                $"<br/><strong>Email:</strong> {Html(data.booking_email)}" +
                $"<br/><strong>Telefono:</strong> {Html(data.booking_telefono)}" +
                $"<br/><strong>Indirizzo:</strong> {Html(data.booking_indirizzo)}" +
                $"-{Html(data.booking_citta)}-{Html(data.booking_cap)}-{Html(data.booking_provincia)}" +
                $"<br/><strong>Note:</strong> {Html(data.booking_note)}" +
                $"<br/><strong>Condizioni Generali Prenotazione:</strong> {Html(data.condizioni_generali_prenotazione)}" +
                $"<br/><strong>Condizioni Prenotazione Specifiche:</strong> {Html(data.booking_condizioni_generali_prenotazione_specifiche)}" +
                $"<br/><strong>Privacy Servizio:</strong> {Html(data.booking_privacy_servizio)}" +
                $"<br/><strong>Privacy Marketing:</strong> {Html(data.booking_privacy_marketing)}" +
                $"<br/><strong>Moto:</strong> {Html(data.booking_vehicle)}" +
                $"<br/><strong>Prezzo:</strong> {Html(data.booking_price)}" +
                $"<br/><strong>Url:</strong> {Html(data.booking_url)}" +
                $"<br/><strong>Referrer:</strong> {Html(data.url_referrer)} ";
                
            return ret;
        }

        /// <summary>
        /// Builds the XML for a contact form. modello_interesse is split on spaces into brand and
        /// version. For example, "Triumph Speed Triple RS" gives brand "Triumph" and version "Speed
        /// Triple RS". A single word such as "Bonneville" becomes the brand, and the version stays
        /// "n.d.".
        /// </summary>
        private string ConvertDataToLeadSparkXml(FormLead lead, FormLeadTriumphContentData data)
        {
            string siteDomain = "";
            // Only dealer 26023 gets an origin value; every other dealer gets an empty origin
            // element.
            if (lead.IDDealer == 26023)
            {
                siteDomain = "dealer-site.example";
            }

            string brand = "Triumph";
            string vehicleVersion = "n.d.";
            if (!string.IsNullOrEmpty(data.modello_interesse))
            {
                string[] partBrandModel = data.modello_interesse.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (partBrandModel.Length > 0)
                {
                    brand = partBrandModel[0];
                    if (partBrandModel.Length > 1)
                    {
                        vehicleVersion = string.Join(" ", partBrandModel.Skip(1)).Trim();
                    }
                    // When the brand is "mv", in any case, the brand becomes "mv augusta" and the
                    // word is taken out of the version. "MV Augusta Brutale 800" becomes "augusta
                    // brutale 800", then " brutale 800", lowercased and with a leading space.
                    if (brand.ToLower() == "mv")
                    {
                        brand = "mv augusta";
                        vehicleVersion = vehicleVersion.ToLower().Replace("augusta", "");
                    }
                }
            }

            string time = DateTime.Now.ToString("yyyy-MM-dd HH:mm");
            // CRLF pairs are removed before the placeholders are filled, so line breaks inside
            // user values are kept as they are.
            string xml = _LeadSparkXmlDataTemplate.Replace("\r\n", "");
            xml = xml.Replace("{idlead}", lead.ID.ToString());
            xml = xml.Replace("{time}", time);
            xml = xml.Replace("{sitedomain}", siteDomain);
            // Null values are replaced with "n.d." before escaping because XmlString reads
            // text.Length and would throw on null. Time and siteDomain are not escaped.
            xml = xml.Replace("{urlreferrer}", XmlString(lead.Url ?? "n.d."));
            xml = xml.Replace("{brand}", XmlString(brand.ToTitleCaseFirst()));
            xml = xml.Replace("{version}", XmlString(vehicleVersion.ToTitleCaseFirst()));
            xml = xml.Replace("{name}", XmlString(data.nome ?? "n.d."));
            xml = xml.Replace("{surname}", XmlString(data.cognome ?? "n.d."));
            xml = xml.Replace("{email}", XmlString(data.email ?? "n.d."));
            xml = xml.Replace("{tel}", XmlString(data.telefono ?? "n.d."));
            // The contact form has no city or zip fields, so these elements stay empty.
            xml = xml.Replace("{city}", "");
            xml = xml.Replace("{zip_code}", "");
            // An empty or null note leaves the message element empty, not "n.d.".
            xml = xml.Replace("{message}", !string.IsNullOrEmpty(data.note) ? XmlString(data.note) : "");
            // Marketing consent is "1" only when the value is "si", compared in lowercase; any
            // other value, including null, gives "0".
            xml = xml.Replace("{privacy_mkt}", !string.IsNullOrEmpty(data.privacy_marketing) && data.privacy_marketing.ToLower() == "si" ? "1" : "0");

            return xml;
        }

        /// <summary>
        /// Builds the same XML as the contact form overload, with the same brand and version rules,
        /// but takes the vehicle from booking_vehicle. City and zip are filled from the booking
        /// address, as empty strings when null.
        /// </summary>
        private string ConvertDataToLeadSparkXml(FormLead lead, FormLeadTriumphBookingData data)
        {
            string siteDomain = "";
            if (lead.IDDealer == 26023)
            {
                siteDomain = "dealer-site.example";
            }

            string brand = "Triumph";
            string vehicleVersion = "n.d.";
            if (!string.IsNullOrEmpty(data.booking_vehicle))
            {
                string[] partBrandModel = data.booking_vehicle.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (partBrandModel.Length > 0)
                {
                    brand = partBrandModel[0];
                    if (partBrandModel.Length > 1)
                    {
                        vehicleVersion = string.Join(" ", partBrandModel.Skip(1)).Trim();
                    }
                    if (brand.ToLower() == "mv")
                    {
                        brand = "mv augusta";
                        vehicleVersion = vehicleVersion.ToLower().Replace("augusta", "");
                    }
                }
            }


            string time = DateTime.Now.ToString("yyyy-MM-dd HH:mm");
            string xml = _LeadSparkXmlDataTemplate.Replace("\r\n", "");
            xml = xml.Replace("{idlead}", lead.ID.ToString());
            xml = xml.Replace("{time}", time);
            xml = xml.Replace("{sitedomain}", siteDomain);
            xml = xml.Replace("{urlreferrer}", XmlString(lead.Url ?? "n.d."));
            xml = xml.Replace("{brand}", XmlString(brand.ToTitleCaseFirst()));
            xml = xml.Replace("{version}", XmlString(vehicleVersion.ToTitleCaseFirst()));
            xml = xml.Replace("{name}", XmlString(data.booking_nome ?? "n.d."));
            xml = xml.Replace("{surname}", XmlString(data.booking_cognome ?? "n.d."));
            xml = xml.Replace("{email}", XmlString(data.booking_email ?? "n.d."));
            xml = xml.Replace("{tel}", XmlString(data.booking_telefono ?? "n.d."));
            xml = xml.Replace("{city}", XmlString(data.booking_citta ?? ""));
            xml = xml.Replace("{zip_code}", XmlString(data.booking_cap ?? ""));
            xml = xml.Replace("{message}", !string.IsNullOrEmpty(data.booking_note) ? XmlString(data.booking_note) : "");
            xml = xml.Replace("{privacy_mkt}", !string.IsNullOrEmpty(data.booking_privacy_marketing) && data.booking_privacy_marketing.ToLower() == "si" ? "1" : "0");

            return xml;
        }

        /// <summary>
        /// Convert.ToString of a null object gives an empty string, so a null value encodes to ""
        /// and not to an exception. WebUtility.HtmlEncode escapes characters such as &lt;, &gt; and
        /// &amp;.
        /// </summary>
        private static string Html(object value)
        {
            return WebUtility.HtmlEncode(Convert.ToString(value));
        }

         /// <summary>
         /// text must not be null. In element content only &lt;, &gt; and &amp; are escaped. With
         /// isAttribute set, quotes, newline, CR and tab are also written as character references,
         /// so they keep their value inside a quoted attribute.
         /// </summary>
         public static string XmlString(string text, bool isAttribute = false)
        {
            var stringBuilder = new StringBuilder(text.Length);
            foreach (var ch in text)
                switch (ch)
                {
                    case '<': stringBuilder.Append("&lt;"); break;
                    case '>': stringBuilder.Append("&gt;"); break;
                    case '&': stringBuilder.Append("&amp;"); break;

                    case '\"':
                      if (isAttribute) stringBuilder.Append("&quot;");
                      else stringBuilder.Append(ch);
                      break;
                    case '\'':
                      if (isAttribute) stringBuilder.Append("&apos;");
                      else stringBuilder.Append(ch);
                      break;

                    case '\n':
                      if (isAttribute) stringBuilder.Append("&#xA;");
                      else stringBuilder.Append(ch);
                      break;
                    case '\r':
                      if (isAttribute) stringBuilder.Append("&#xD;");
                      else stringBuilder.Append(ch);
                      break;
                    case '\t':
                      if (isAttribute) stringBuilder.Append("&#x9;");
                      else stringBuilder.Append(ch);
                      break;

                    default:
                      if (ch >= ' ')
                        stringBuilder.Append(ch);
                      break;
                }

            return stringBuilder.ToString();
        }

    }
}
