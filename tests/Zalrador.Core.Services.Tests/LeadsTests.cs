/*
 * Integration tests for lead delivery. LeadsSite builds a DI container whose lead services store
 * leads in a temporary SQLite file and send them to a local SMTP server, a CRM server and a LEAP
 * server. Each test queues leads through a factory-made service, runs that service's send job, and
 * then checks three things: the stored rows (status, LEAP result, error), what each server
 * received, and the parsed mails. The database file is chosen through a process-wide environment
 * variable, so a site must be disposed before the next one is built to restore that variable and
 * delete its file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using MimeKit;
using netDumbster.smtp;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Stubs;
using Xunit;
using Zalrador.Core.Data.DataDbContexts;
using Zalrador.Core.Data.Interfaces;
using Zalrador.Core.Data.Models;
using Zalrador.Core.Data.Providers;
using Zalrador.Core.Services.FordCRM;
using Zalrador.Core.Services.TriumphLeads;
using Zalrador.Core.Services.Vehicles;

namespace Zalrador.Core.Services.Tests
{
    /// <summary>
    /// A site's lead wiring against the stand-ins: a fresh SQLite database, the SMTP server (netDumbster),
    /// the FordCRM SOAP service and the LEAP API; the lead services come from their factories.
    /// </summary>
    public sealed class LeadsSite : IDisposable
    {
        /// <summary>
        /// Shared by the site's LEAP options and the LeapApiServer, so the token endpoint grants
        /// tokens. The theory builds a second server with the same pair.
        /// </summary>
        public const string ClientId = "zalrador-dws";
        public const string ClientSecret = "leap-secret";

        /// <summary>
        /// Value of the connection setting before this site replaced it; Dispose puts it back,
        /// including null.
        /// </summary>
        private readonly string _previousDb;
        /// <summary>
        /// Unique temp path per site, so rows queued in one test never appear in another.
        /// </summary>
        private readonly string _dbFile;

        public SimpleSmtpServer Smtp { get; }
        public FordCrmServer Crm { get; }
        public LeapApiServer Leap { get; }
        public ServiceProvider Provider { get; }
        public IServiceScope Scope { get; }
        /// <summary>
        /// Resolved from the root provider, but registered as a singleton, so it is the same
        /// in-memory buffer the send job reads. Tests can seed it or check that it was emptied.
        /// </summary>
        public ILeadsBufferService<LEAPAPISendResult> Buffer => Provider.GetRequiredService<ILeadsBufferService<LEAPAPISendResult>>();

        /// <summary>
        /// leapLeadsPerMinute is passed to the LEAP server; int.MaxValue never limits, and the
        /// theory passes 1 to get a rate-limit answer on the second lead. leads lets a test
        /// override options after the defaults.
        /// </summary>
        public LeadsSite(int leapLeadsPerMinute = int.MaxValue, Action<LeadIntegrationServiceOptions> leads = null)
        {
            _previousDb = Environment.GetEnvironmentVariable(DataConnection.SETTING);
            _dbFile = Path.Combine(Path.GetTempPath(), $"leads-{Guid.NewGuid():N}.db");
            // Every context factory below is called with CreateDbContext(null), and they all reach
            // this file through this variable. It therefore has to be set before any service or
            // context is created.
            Environment.SetEnvironmentVariable(DataConnection.SETTING, "Data Source=" + _dbFile);
            // The mail options read the port from Smtp.Configuration, so the port the server
            // actually started on is used.
            Smtp = SimpleSmtpServer.Start();
            Crm = new FordCrmServer();
            Leap = new LeapApiServer(ClientId, ClientSecret, leapLeadsPerMinute);

            var services = new ServiceCollection();
            services.AddLogging();
            services.Configure<LeadIntegrationServiceOptions>(o =>
            {
                // Both switches on so queueing and the send job work by default. L1 turns
                // AllowUnQueueLeads off to show the send job then does nothing.
                o.AllowQueueLeads = o.AllowUnQueueLeads = true;
                o.CrmEndpoint = Crm.Url;
                o.LeapLeadUrl = Leap.LeadUrl;
                o.LeapTokenUrl = Leap.TokenUrl;
                o.LeapClientId = ClientId;
                o.LeapClientSecret = ClientSecret;
                // Runs last, so a test's override wins over every default set above.
                leads?.Invoke(o);
            });
            services.Configure<EmailOptions>(o =>
            {
                o.smtp = "127.0.0.1";
                o.port = Smtp.Configuration.Port;
                o.nameFrom = "Zalrador Leads";
                o.mailFrom = "leads@zalrador.it";
                o.EmailForTest = "verifica@zalrador.it";
            });
            // In memory and a singleton, so entries live as long as the provider and are shared by
            // all services of this site.
            services.AddSingleton<ILeadsBufferService<LEAPAPISendResult>, LeadsMemoryBufferService<LEAPAPISendResult>>();
            // Two separate contexts, one for the stock and one for sold vehicles, both pointed at
            // the site database by the environment variable.
            services.AddTransient<IVehiclesProvider>(_ => new VehiclesProvider(new VehiclesDbContextFactory().CreateDbContext(null), new VehiclesDbContextFactory().CreateSoldDbContext(null)));
            services.AddTransient<IVehiclesImagesProvider>(sp => new VehiclesImagesProvider(sp.GetRequiredService<IOptions<DataProvidersOptions>>(), new ImagesDbContextFactory().CreateDbContext(null)));
            services.AddTransient<IVehicleServiceMinimalVersion, VehicleServiceMinimalVersion>();
            services.AddTransient<ILEAPFormLeadIntegrationService, LEAPAPIHandler>();
            // The factories are scoped and resolved from the single Scope, so Ford() and Triumph()
            // always reach the same factory instance within a site.
            services.AddScoped<IGTBLeadIntegrationServiceFactory, ELVEDORLeadIntegrationServiceFactory>();
            services.AddScoped<ITriumphLeadIntegrationServiceFactory, TriumphLeadIntegrationServiceFactory>();
            Provider = services.BuildServiceProvider();
            // Publishes this provider through a static. Code that reads VehicleExtensions.Instance
            // resolves services from the newest site.
            VehicleExtensions.Instance = Provider;
            Scope = Provider.CreateScope();
        }

        public ELVEDORLeadIntegrationService Ford(bool withLocalContext = false)
        {
            // withLocalContext is passed straight to the factory; L6 shows queueing and sending
            // give the same result either way.
            return Scope.ServiceProvider.GetRequiredService<IGTBLeadIntegrationServiceFactory>().CreateService(withLocalContext);
        }

        public TriumphLeadIntegrationService Triumph(bool withLocalContext = false)
        {
            return Scope.ServiceProvider.GetRequiredService<ITriumphLeadIntegrationServiceFactory>().CreateService(withLocalContext);
        }

        public FormLead[] FordLeads()
        {
            // A fresh context per call reads what the services committed through their own
            // contexts. Ordering by ID makes index 0 the first lead queued.
            using var context = new FormLeadsDbContextFactory().CreateDbContext(null);
            return context.FormLeads.OrderBy(l => l.ID).ToArray();
        }

        public FormLead[] TriumphLeads()
        {
            using var context = new FormLeadsTriumphDbContextFactory().CreateDbContext(null);
            return context.FormLeads.OrderBy(l => l.ID).ToArray();
        }

        public MimeMessage[] Mails()
        {
            // netDumbster keeps each received message as raw text. Loading it with MimeKit gives
            // parsed To, Subject and HtmlBody for the asserts.
            return Smtp.ReceivedEmail.Select(m => MimeMessage.Load(new MemoryStream(Encoding.UTF8.GetBytes(m.Data)))).ToArray();
        }

        /// <summary>
        /// direct sets SendDirectToDealer, which sends the lead only by mail. telefono and
        /// vehicleuid let tests vary the phone format and link a stock car. campaign_parameters
        /// reaches the CRM as key/value pairs in L2.
        /// </summary>
        public static FormLead FordLead(int dealer, FormLeadCategory category, bool direct = false, string recipients = "vendite@dealer-ford.it",
            string telefono = "333 123 4567", string vehicleuid = null)
        {
            var data = new FormLeadContentData
            {
                nome = "Mario",
                cognome = "Rossi",
                email = "mario.rossi@esempio.it",
                telefono = telefono,
                modello_interesse = "Kuga",
                note = "Vorrei un preventivo",
                privacy_mail = "si",
                url_referrer = "https://www.dealer-ford.it/kuga?utm_source=google&page=2",
                vehicleuid = vehicleuid,
                SendDirectToDealer = direct,
                campaign_parameters = new Dictionary<string, string> { { "utm_source", "google" } }
            };
            // CategoryID carries the category enum value. The CRM subject and the LEAP request and
            // campaign codes are chosen from it.
            return new FormLead
            {
                IDDealer = dealer,
                CategoryID = (int)category,
                ContentData = JsonConvert.SerializeObject(data),
                Url = "https://www.dealer-ford.it/kuga",
                Sender = "sito@dealer-ford.it",
                Recipients = recipients,
                RequestDate = DateTime.Now
            };
        }

        /// <summary>
        /// data is serialized as is, so contact and booking objects share this helper. sender
        /// matters because the booking test expects one lead to be re-addressed to its sender.
        /// </summary>
        public static FormLead TriumphLead(int dealer, object data, string sender = "sito@dealer-triumph.it", string recipients = "moto@dealer-triumph.it")
        {
            return new FormLead
            {
                IDDealer = dealer,
                ContentData = JsonConvert.SerializeObject(data),
                Url = "https://www.dealer-triumph.it/contatti",
                Sender = sender,
                Recipients = recipients,
                RequestDate = DateTime.Now
            };
        }

        /// <summary>
        /// Scope goes before Provider because it was created from it. Pools are cleared so no
        /// pooled SQLite connection keeps the file open when it is deleted. The variable is
        /// restored before the file is removed.
        /// </summary>
        public void Dispose()
        {
            Scope.Dispose();
            Provider.Dispose();
            Leap.Dispose();
            Crm.Dispose();
            Smtp.Stop();
            SqliteConnection.ClearAllPools();
            Environment.SetEnvironmentVariable(DataConnection.SETTING, _previousDb);
            File.Delete(_dbFile);
        }
    }

    /// <summary>
    /// Every test builds its own LeadsSite in a using, so the database and servers go away with the
    /// test even when an assert fails.
    /// </summary>
    public class LeadsTests
    {
        private static FormLeadTriumphContentData TriumphContact()
        {
            // sobject_form is the value L5 expects as the mail subject.
            return new FormLeadTriumphContentData { nome = "Luca", cognome = "Bianchi", email = "luca@esempio.it", modello_interesse = "Triumph Speed Triple", sobject_form = "Richiesta informazioni" };
        }

        // L1
        [Fact]
        public void QueueLeadInfo_StoresTheLeadUndelivered_AndTheSendJobWaitsForAllowUnQueueLeads()
        {
            // Only the send side is disabled, so queueing still stores the row.
            using var site = new LeadsSite(leads: o => o.AllowUnQueueLeads = false);
            site.Ford().QueueLeadInfo(LeadsSite.FordLead(12345, FormLeadCategory.Preventivo_Nuovo));

            // With AllowUnQueueLeads off this call sends nothing. The row stays Undelivered and
            // the CRM gets no lead.
            site.Ford().SendUndeliveredLeadsToCRM();

            var lead = Assert.Single(site.FordLeads());
            Assert.Equal(FormLeadDeliveryStatus.Undelivered, lead.DeliveryStatus);
            // ContentData round-trips: what FordLead serialized is read back by
            // FormLeadContentData.BuildFromJson.
            Assert.Equal("Rossi", FormLeadContentData.BuildFromJson(lead.ContentData).cognome);
            Assert.Empty(site.Crm.Service.Leads);
        }

        // L2
        [Fact]
        public void SendUndeliveredLeadsToCRM_SendsToTheCrmAndLeap_AndStoresDelivered()
        {
            using var site = new LeadsSite();
            site.Ford().QueueLeadInfo(LeadsSite.FordLead(12345, FormLeadCategory.Preventivo_Nuovo));

            site.Ford().SendUndeliveredLeadsToCRM();

            var lead = Assert.Single(site.FordLeads());
            var crmLead = Assert.Single(site.Crm.Service.Leads);
            // The CRM id is the stored row ID as text and the dealer is IDDealer as text. The
            // subject is the category name with its underscore turned into a space, so
            // Preventivo_Nuovo becomes "Preventivo Nuovo".
            Assert.Equal((lead.ID.ToString(), "12345", "67", "Preventivo Nuovo"), (crmLead.id, crmLead.dealer, crmLead.campagna, crmLead.subject));
            Assert.Equal("google", crmLead.SubCampaign.CoppieChiaveValore.Single(c => c.key == "utm_source").value);
            // LEAP gets the same lead, with the dealer code under LeadSource.DealerCode.
            Assert.Equal("12345", (string)Assert.Single(site.Leap.Leads).SelectToken("LeadSource.DealerCode"));
            Assert.Equal(FormLeadDeliveryStatus.Delivered, lead.DeliveryStatus);
            Assert.Equal((int)LEAPAPISendResultType.OK, lead.LEAPResult);
            // A lead that is not sent direct to the dealer produces no mail.
            Assert.Empty(site.Smtp.ReceivedEmail);
        }

        // L3, with the LEAP mapping of a car of the stock
        [Fact]
        public void LEAPAPIHandler_MapsALeadWithAStockCar_AndSendsItWithAToken()
        {
            using var site = new LeadsSite();
            // The stock row goes into the site database. Its UID 9001 is what the lead's
            // vehicleuid "9001" points at.
            using (var stock = new VehiclesDbContextFactory().CreateDbContext(null))
            {
                stock.Vehicles.Add(new Vehicle
                {
                    ID = 1, UID = 9001, IDDealer = 12345, VehicleType = "F", BodyStyleCode = "SUV", Brand = "Ford", Model = "Kuga",
                    Version = "Kuga ST-Line", MacroUsageCode = "nuova", RetailPrice = 40000, OptionalPrice = 1500,
                    RetailPricePrimaryDiscount = 3000, ChassisID = "WF0FXXWPMFKY12345", FuelCode = "H", Colour = "Blu"
                });
                stock.SaveChanges();
            }
            // The handler is transient and used alone here, bypassing the send job. Mapping and
            // sending can therefore be checked on their own.
            var handler = site.Provider.GetRequiredService<ILEAPFormLeadIntegrationService>();

            var leapLead = handler.MapFormLeadToLeapLead(LeadsSite.FordLead(12345, FormLeadCategory.Test_Drive_Nuovo, vehicleuid: "9001"));
            // SendLead first gets a token with the site's client pair; without a valid token the
            // send would not return OK.
            var result = handler.SendLead(leapLead);

            Assert.Equal(LEAPAPISendResultType.OK, result.Result);
            var sent = Assert.Single(site.Leap.Leads);
            Assert.Equal("TDR", (string)sent.SelectToken("LeadSource.ConsumerRequest"));
            Assert.Equal("ITADWS0002", (string)sent.SelectToken("LeadSource.CampaignCode"));
            // The expected price 38500 is RetailPrice 40000 plus OptionalPrice 1500 minus
            // RetailPricePrimaryDiscount 3000. The model and VIN come from the stock row, not from
            // modello_interesse.
            Assert.Equal(("Ford", "Kuga", "SUV", "N", 38500, "6", "WF0FXXWPMFKY12345"),
                ((string)sent["VOI"]["VoiMake"], (string)sent["VOI"]["VoiModel"], (string)sent["VOI"]["VoiBodyStyle"], (string)sent["VOI"]["VoiNewOrUsed"],
                 (int)sent["VOI"]["VoiAdvertisedPrice"], (string)sent["VOI"]["VoiFuelType"], (string)sent["VOI"]["VoiVIN"]));
            var contacts = sent.SelectToken("CustomerContacts.CustomerContactInfo").Select(c => ((string)c["DeviceType"], (string)c["DeviceValue"])).ToArray();
            // Email comes first and the phone second. "333 123 4567" is sent as "+393331234567",
            // with spaces dropped and the country prefix added.
            Assert.Equal(new[] { ("14", "mario.rossi@esempio.it"), ("42", "+393331234567") }, contacts);
            string comments = (string)sent.SelectToken("CustomerLeadInfo.Comments");
            Assert.Contains("Vorrei un preventivo", comments);
            // Comments carries the note plus JSON fragments, here the SCID and the utm_source from
            // campaign_parameters.
            Assert.Contains("\"SCID\":65", comments);
            Assert.Contains("\"UTCS\":\"google\"", comments);
        }

        [Fact]
        public void LEAPMapping_UsedCarRequestWithoutStockCar_LandlineAndModelOfInterest()
        {
            using var site = new LeadsSite();
            var handler = site.Provider.GetRequiredService<ILEAPFormLeadIntegrationService>();

            // A number starting with 0 instead of 3 is expected to map to DeviceType "20" rather
            // than "42", with the same normalization ("02 1234 5678" gives "+390212345678").
            var leapLead = handler.MapFormLeadToLeapLead(LeadsSite.FordLead(12345, FormLeadCategory.Preventivo_Usato, telefono: "02 1234 5678"));

            Assert.Equal(("SL1", "ITADWS0003", "Preventivo Usato"), (leapLead.LeadSource.ConsumerRequest, leapLead.LeadSource.CampaignCode, leapLead.CustomerLeadInfo.CampaignName));
            // Index 1 is the phone entry, as email is listed first.
            Assert.Equal(("20", "+390212345678"), (leapLead.CustomerContacts.CustomerContactInfo[1].DeviceType, leapLead.CustomerContacts.CustomerContactInfo[1].DeviceValue));
            // With no vehicleuid, VOI uses the model of interest only, and VoiNewOrUsed stays
            // null.
            Assert.Equal(("Ford", "Kuga", null), (leapLead.VOI.VoiMake, leapLead.VOI.VoiModel, leapLead.VOI.VoiNewOrUsed));

            // Different categories map to different codes. Both test-drive variants give "TDR" but
            // each has its own campaign code.
            var usedTestDrive = handler.MapFormLeadToLeapLead(LeadsSite.FordLead(12345, FormLeadCategory.Test_Drive_Usato_Ford_Approved));
            var machETestDrive = handler.MapFormLeadToLeapLead(LeadsSite.FordLead(12345, FormLeadCategory.Richiesta_TDR_MachE));
            Assert.Equal(("TDR", "ITADWS0016"), (usedTestDrive.LeadSource.ConsumerRequest, usedTestDrive.LeadSource.CampaignCode));
            Assert.Equal(("TDR", "ITADWS0020"), (machETestDrive.LeadSource.ConsumerRequest, machETestDrive.LeadSource.CampaignCode));
        }

        // L4
        [Fact]
        public void LeapSqLiteBuffer_KeepsResultsAcrossInstancesUntilRemoved()
        {
            // A random id from 1000000 up. The test counts on no other entry with the same id in
            // this buffer.
            int id = new Random().Next(1000000, int.MaxValue);
            // This instance is dropped right away; the next one must still find the entry, which
            // shows the buffer is stored outside the object.
            new LEAPLeadsSqLiteBufferService().AddLeadToBuffer(id, new LEAPAPISendResult { Result = LEAPAPISendResultType.TooManyRequest, ErrorMsg = "429" });

            var buffer = new LEAPLeadsSqLiteBufferService();
            Assert.True(buffer.IsLeadInBuffer(id));
            // Adding an id that is already present still returns true.
            Assert.True(new LEAPLeadsSqLiteBufferService().AddLeadToBuffer(id, new LEAPAPISendResult { Result = LEAPAPISendResultType.TooManyRequest, ErrorMsg = "429" }));
            Assert.Equal((LEAPAPISendResultType.TooManyRequest, "429"), (buffer.Buffer[id].Result, buffer.Buffer[id].ErrorMsg));
            // Removal through one instance is seen by a new one, so the entry is gone from the
            // shared store.
            Assert.True(buffer.RemoveLeadToBuffer(id));
            Assert.False(new LEAPLeadsSqLiteBufferService().IsLeadInBuffer(id));
        }

        // L5
        [Fact]
        public void TriumphLead_QueuedAndEmailedToTheDealer()
        {
            using var site = new LeadsSite();
            site.Triumph().QueueLeadInfo(LeadsSite.TriumphLead(30001, TriumphContact()));

            // The Triumph job mails leads instead of calling the CRM or LEAP.
            site.Triumph().SendUndeliveredLeads();

            var mail = Assert.Single(site.Mails());
            // The mail goes to the lead's Recipients and takes sobject_form as its subject.
            Assert.Equal("moto@dealer-triumph.it", mail.To.Mailboxes.Single().Address);
            Assert.Equal("Richiesta informazioni", mail.Subject);
            Assert.Contains("Cognome: Bianchi", mail.HtmlBody);
            // The body has the readable fields and, for this contact lead, no "<lead>" block.
            Assert.DoesNotContain("<lead>", mail.HtmlBody);
            Assert.Equal(FormLeadDeliveryStatus.Delivered, Assert.Single(site.TriumphLeads()).DeliveryStatus);
        }

        // L6
        [Fact]
        public void Factories_KeepFordAndTriumphQueuesApart_WithOrWithoutLocalContext()
        {
            using var site = new LeadsSite();
            // Each lead is queued through the other context mode, to show the mode does not decide
            // which queue a lead joins.
            site.Ford(withLocalContext: true).QueueLeadInfo(LeadsSite.FordLead(12345, FormLeadCategory.Preventivo_Nuovo));
            site.Triumph(withLocalContext: false).QueueLeadInfo(LeadsSite.TriumphLead(30001, TriumphContact()));

            // Only the Triumph queue is processed. One mail goes out and the Ford row stays
            // Undelivered.
            site.Triumph(withLocalContext: true).SendUndeliveredLeads();
            Assert.Single(site.Smtp.ReceivedEmail);
            Assert.Equal(FormLeadDeliveryStatus.Undelivered, Assert.Single(site.FordLeads()).DeliveryStatus);

            site.Ford(withLocalContext: false).SendUndeliveredLeadsToCRM();
            Assert.Single(site.Crm.Service.Leads);
            Assert.Equal(FormLeadDeliveryStatus.Delivered, Assert.Single(site.FordLeads()).DeliveryStatus);
            // The Ford send job adds no mail, because its lead is not direct to the dealer.
            Assert.Single(site.Smtp.ReceivedEmail);
        }

        [Theory]
        [InlineData("accepted", FormLeadDeliveryStatus.Delivered, LEAPAPISendResultType.OK)]
        [InlineData("rate limited", FormLeadDeliveryStatus.Undelivered, LEAPAPISendResultType.TooManyRequest)]
        [InlineData("token unknown to the lead API", FormLeadDeliveryStatus.Rejected, LEAPAPISendResultType.Error)]
        [InlineData("client refused by the token endpoint", FormLeadDeliveryStatus.Undelivered, LEAPAPISendResultType.InvalidAccessToken)]
        public void LeapAnswer_SetsTheStoredStatus(string answer, FormLeadDeliveryStatus status, LEAPAPISendResultType result)
        {
            // A server with the same credentials but its own tokens. Its token is valid at its own
            // endpoint but unknown to the site's lead endpoint.
            using var otherLeap = new LeapApiServer(LeadsSite.ClientId, LeadsSite.ClientSecret);
            // One lead per minute only in the rate-limit case: the first of the two leads is
            // accepted and the second gets the rate-limit answer.
            using var site = new LeadsSite(answer == "rate limited" ? 1 : int.MaxValue, o =>
            {
                // Each case swaps one option. Either the token comes from otherLeap, or the secret
                // is wrong so the token endpoint refuses the client.
                o.LeapTokenUrl = answer == "token unknown to the lead API" ? otherLeap.TokenUrl : o.LeapTokenUrl;
                o.LeapClientSecret = answer == "client refused by the token endpoint" ? "wrong" : o.LeapClientSecret;
            });
            site.Ford().QueueLeadInfo(LeadsSite.FordLead(12345, FormLeadCategory.Preventivo_Nuovo));
            // Two leads, so the rate-limit case has one accepted and one refused; the last row
            // carries the case's outcome.
            site.Ford().QueueLeadInfo(LeadsSite.FordLead(12345, FormLeadCategory.Preventivo_Nuovo));

            site.Ford().SendUndeliveredLeadsToCRM();

            var last = site.FordLeads().Last();
            // The trace per case: accepted gives Delivered/OK. Rate limited gives
            // Undelivered/TooManyRequest. An unknown token gives Rejected/Error. A refused client
            // gives Undelivered/InvalidAccessToken.
            Assert.Equal((status, (int)result), (last.DeliveryStatus, last.LEAPResult.Value));
            Assert.Equal(answer == "accepted" ? 2 : answer == "rate limited" ? 1 : 0, site.Leap.Leads.Count);
            // The CRM gets both leads in every case, whatever LEAP answers.
            Assert.Equal(2, site.Crm.Service.Leads.Count);
            // Results are stored on the rows; none is left in the buffer after the job.
            Assert.Empty(site.Buffer.Buffer);
        }

        [Fact]
        public void DirectToDealerLeads_GoOnlyByEmail()
        {
            using var site = new LeadsSite();
            // The "; "-separated recipients become two To addresses in one mail.
            site.Ford().QueueLeadInfo(LeadsSite.FordLead(12345, FormLeadCategory.Preventivo_Nuovo, direct: true, recipients: "vendite@dealer-ford.it; usato@dealer-ford.it"));
            site.Ford().QueueLeadInfo(LeadsSite.FordLead(12345, FormLeadCategory.Test_Drive_Nuovo));

            site.Ford().SendUndeliveredLeadsToCRM();

            var leads = site.FordLeads();
            // Only the second, non-direct lead reaches the CRM and LEAP. The direct one goes only
            // by mail.
            Assert.Equal(leads[1].ID.ToString(), Assert.Single(site.Crm.Service.Leads).id);
            Assert.Single(site.Leap.Leads);
            var mail = Assert.Single(site.Mails());
            Assert.Equal(new[] { "vendite@dealer-ford.it", "usato@dealer-ford.it" }, mail.To.Mailboxes.Select(m => m.Address));
            // The subject ends with the category name, spaced as in the CRM subject.
            Assert.Equal("Dealer Web Sites Ford - Preventivo Nuovo", mail.Subject);
            Assert.Contains("Cognome: Rossi", mail.HtmlBody);
            Assert.All(leads, l => Assert.Equal(FormLeadDeliveryStatus.Delivered, l.DeliveryStatus));
            // The direct lead was never sent to LEAP, so its LEAPResult stays null.
            Assert.Equal(new int?[] { null, 1 }, leads.Select(l => l.LEAPResult));
        }

        [Fact]
        public void DisabledCategoriesAndDealers_AreNotSentToLeap_DealerCodesAreRemapped()
        {
            using var site = new LeadsSite();
            // The first three are expected to be LEAP-disabled by category or by dealer. The last
            // four are expected to have their dealer codes remapped.
            var leads = new[]
            {
                LeadsSite.FordLead(12345, FormLeadCategory.Assistenza_Tagliando),
                LeadsSite.FordLead(12345, FormLeadCategory.Assistenza_Officina_hidden_page),
                LeadsSite.FordLead(99999, FormLeadCategory.Preventivo_Nuovo),
                LeadsSite.FordLead(29600, FormLeadCategory.Preventivo_Nuovo),
                LeadsSite.FordLead(63000, FormLeadCategory.Preventivo_Nuovo),
                LeadsSite.FordLead(37700, FormLeadCategory.Preventivo_Nuovo),
                LeadsSite.FordLead(10500, FormLeadCategory.Preventivo_Nuovo)
            };
            foreach (var lead in leads)
            {
                site.Ford().QueueLeadInfo(lead);
            }

            site.Ford().SendUndeliveredLeadsToCRM();

            // Every lead still reaches the CRM, with the remapped code. For example, 29600 is sent
            // as 12600 and 37700 as 43700.
            Assert.Equal(new[] { "12345", "12345", "99999", "12600", "63010", "43700", "10510" }, site.Crm.Service.Leads.Select(l => l.dealer));
            // Only the four enabled leads reach LEAP, with the same remapped codes.
            Assert.Equal(new[] { "12600", "63010", "43700", "10510" }, site.Leap.Leads.Select(l => (string)l.SelectToken("LeadSource.DealerCode")));
            var stored = site.FordLeads();
            // Disabled leads are stored Rejected with the Disabled result, even though the CRM
            // took them.
            Assert.All(stored.Take(3), l => Assert.Equal((FormLeadDeliveryStatus.Rejected, (int)LEAPAPISendResultType.Disabled), (l.DeliveryStatus, l.LEAPResult.Value)));
            Assert.All(stored.Skip(3), l => Assert.Equal(FormLeadDeliveryStatus.Delivered, l.DeliveryStatus));
            // The remap applies only to what is sent; the stored row keeps its IDDealer 29600.
            Assert.Equal(29600, stored[3].IDDealer);
        }

        [Fact]
        public void LeadsInTheLeapBuffer_AreSkipped_AndTheirBufferedResultIsStored()
        {
            using var site = new LeadsSite();
            site.Ford().QueueLeadInfo(LeadsSite.FordLead(12345, FormLeadCategory.Preventivo_Nuovo));
            site.Ford().QueueLeadInfo(LeadsSite.FordLead(12345, FormLeadCategory.Preventivo_Nuovo));
            int buffered = site.FordLeads()[0].ID;
            // Seeding an OK result makes the job treat this lead as already sent to LEAP.
            site.Buffer.AddLeadToBuffer(buffered, new LEAPAPISendResult { Result = LEAPAPISendResultType.OK, ErrorMsg = "" });

            site.Ford().SendUndeliveredLeadsToCRM();

            // The buffered lead is not sent again to the CRM; its stored result comes from the
            // buffer instead.
            Assert.DoesNotContain(site.Crm.Service.Leads, l => l.id == buffered.ToString());
            Assert.Single(site.Leap.Leads);
            Assert.All(site.FordLeads(), l => Assert.Equal(FormLeadDeliveryStatus.Delivered, l.DeliveryStatus));
            // The job removes the entry after storing it, so a later run does not pick it up
            // again.
            Assert.Empty(site.Buffer.Buffer);
        }

        [Fact]
        public void LeadsStuckInProcessing_ArePickedUpAgainAfterThirtyMinutes()
        {
            using var site = new LeadsSite();
            site.Ford().QueueLeadInfo(LeadsSite.FordLead(12345, FormLeadCategory.Preventivo_Nuovo));
            site.Ford().QueueLeadInfo(LeadsSite.FordLead(12345, FormLeadCategory.Preventivo_Nuovo));
            var ids = site.FordLeads().Select(l => l.ID).ToArray();
            var provider = new FormLeadsProvider(new FormLeadsDbContextFactory().CreateDbContext(null));
            // Going through the provider sets the status and its time directly. ids[0] has been
            // Processing for 31 minutes, past the thirty-minute limit in the test name.
            provider.UpdateLeadDelivery(ids[0], FormLeadDeliveryStatus.Processing, null, DateTime.Now.AddMinutes(-31));
            // This lead has been Processing for only 5 minutes, so the job should leave it alone.
            provider.UpdateLeadDelivery(ids[1], FormLeadDeliveryStatus.Processing, null, DateTime.Now.AddMinutes(-5));

            site.Ford().SendUndeliveredLeadsToCRM();

            Assert.Equal(ids[0].ToString(), Assert.Single(site.Crm.Service.Leads).id);
            // The first lead is sent and stored Delivered. The second keeps its Processing status.
            Assert.Equal(new[] { FormLeadDeliveryStatus.Delivered, FormLeadDeliveryStatus.Processing }, site.FordLeads().Select(l => l.DeliveryStatus));
        }

        [Fact]
        public void SimulateMode_SendsNothingToCrmAndLeap_DirectLeadsGoToTheTestAddress()
        {
            using var site = new LeadsSite();
            site.Ford().QueueLeadInfo(LeadsSite.FordLead(12345, FormLeadCategory.Preventivo_Nuovo));
            site.Ford().QueueLeadInfo(LeadsSite.FordLead(12345, FormLeadCategory.Preventivo_Nuovo, direct: true));

            // In simulate mode nothing reaches the CRM or LEAP. The direct lead's mail goes to
            // EmailForTest instead of the lead's recipients.
            site.Ford().SendUndeliveredLeadsToCRM(simulate: true);

            Assert.Empty(site.Crm.Service.Leads);
            Assert.Empty(site.Leap.Leads);
            Assert.Equal("verifica@zalrador.it", Assert.Single(site.Mails()).To.Mailboxes.Single().Address);
            var leads = site.FordLeads();
            // The non-direct lead keeps its Undelivered status and no LEAP result, so a real run
            // would still send it.
            Assert.Equal((FormLeadDeliveryStatus.Undelivered, (int?)null), (leads[0].DeliveryStatus, leads[0].LEAPResult));
            Assert.Equal(FormLeadDeliveryStatus.Delivered, leads[1].DeliveryStatus);
        }

        [Fact]
        public void CrmUnreachable_LeadsAreNotSentToLeap_NorStoredDelivered()
        {
            // No CRM answers at this endpoint, so the CRM call fails.
            using var site = new LeadsSite(leads: o => o.CrmEndpoint = "http://127.0.0.1:9/Crm.asmx");
            site.Ford().QueueLeadInfo(LeadsSite.FordLead(12345, FormLeadCategory.Preventivo_Nuovo));

            site.Ford().SendUndeliveredLeadsToCRM();

            Assert.Empty(site.Leap.Leads);
            // The lead is left in Processing, not sent to LEAP. The stuck-lead test shows such
            // rows are retried after thirty minutes.
            Assert.Equal(FormLeadDeliveryStatus.Processing, Assert.Single(site.FordLeads()).DeliveryStatus);
        }

        [Fact]
        public void TriumphBookingAndContactEmails_SubjectBodyAndLeadSparkData()
        {
            using var site = new LeadsSite();
            var booking = new FormLeadTriumphBookingData { booking_nome = "Anna", booking_cognome = "Verdi", booking_email = "anna@esempio.it", booking_vehicle = "Triumph Trident 660", booking_price = "500", booking_url = "https://www.dealer-triumph.it/trident" };
            // A booking object instead of a contact object gives the booking subject and body.
            site.Triumph().QueueLeadInfo(LeadsSite.TriumphLead(26023, booking));
            // A dealer 30001 lead with its own sender.
            site.Triumph().QueueLeadInfo(LeadsSite.TriumphLead(30001, TriumphContact(), sender: "commerciale@pelneria.it"));

            site.Triumph().SendUndeliveredLeads();

            var leads = site.TriumphLeads();
            // This lead is stored with IDDealer 5555 and Recipients replaced by its sender, so the
            // mail goes to that sender.
            Assert.Equal((5555, "commerciale@pelneria.it"), (leads[1].IDDealer, leads[1].Recipients));
            // Sorting by address makes the order fixed: the sender address sorts before the
            // booking's recipient, so mails[0] is the contact mail and mails[1] the booking.
            var mails = site.Mails().OrderBy(m => m.To.Mailboxes.Single().Address).ToArray();
            Assert.Equal(new[] { "commerciale@pelneria.it", "moto@dealer-triumph.it" }, mails.Select(m => m.To.Mailboxes.Single().Address));
            Assert.Equal("Triumph Dealer Web Site - Notifica Booking online", mails[1].Subject);
            Assert.Contains("<strong>Cognome:</strong> Verdi", mails[1].HtmlBody);
            // The HTML body also carries tagged fields, such as brand and origin, next to the
            // readable lines.
            Assert.Contains("<brand>Triumph</brand>", mails[1].HtmlBody);
            Assert.Contains("<origin>dealer-site.example</origin>", mails[1].HtmlBody);
            Assert.Equal("Richiesta informazioni", mails[0].Subject);
            // The model of interest appears in the tagged data as "Speed triple", not in its
            // stored case.
            Assert.Contains("<version>Speed triple</version>", mails[0].HtmlBody);
            Assert.All(leads, l => Assert.Equal(FormLeadDeliveryStatus.Delivered, l.DeliveryStatus));
        }

        [Fact]
        public void SmtpRefusal_FordRecipientRefusedIsStop_NoRecipientAndTriumphRefusalAreKoAndRetried()
        {
            // netDumbster refuses (451) a recipient whose domain is shorter than five characters.
            using var site = new LeadsSite();
            // A direct Ford lead to a refused recipient.
            site.Ford().QueueLeadInfo(LeadsSite.FordLead(12345, FormLeadCategory.Preventivo_Nuovo, direct: true, recipients: "vendite@x.it"));
            // A direct Ford lead with no recipients at all, expected to fail before any mail is
            // sent.
            site.Ford().QueueLeadInfo(LeadsSite.FordLead(12345, FormLeadCategory.Preventivo_Nuovo, direct: true, recipients: ""));
            site.Triumph().QueueLeadInfo(LeadsSite.TriumphLead(30001, TriumphContact(), recipients: "moto@x.it"));

            site.Ford().SendUndeliveredLeadsToCRM();
            site.Triumph().SendUndeliveredLeads();

            var ford = site.FordLeads();
            // For direct Ford leads a refused recipient is final: the row is Rejected and
            // DeliveryError holds JSON with the server reply in msg.
            Assert.Equal(FormLeadDeliveryStatus.Rejected, ford[0].DeliveryStatus);
            Assert.Contains("Recipient not accepted", JsonConvert.DeserializeObject<ErrorDetail>(ford[0].DeliveryError).msg);
            // An empty recipient list leaves the row Undelivered, so it is tried again.
            Assert.Equal(FormLeadDeliveryStatus.Undelivered, ford[1].DeliveryStatus);
            Assert.Contains("empty or not valid recipients", ford[1].DeliveryError);
            var triumph = Assert.Single(site.TriumphLeads());
            // The same refusal on a Triumph lead leaves it Undelivered, unlike the Ford case.
            Assert.Equal(FormLeadDeliveryStatus.Undelivered, triumph.DeliveryStatus);
            Assert.Contains("Recipient not accepted", triumph.DeliveryError);
            // Neither refusal produced a mail on the server.
            Assert.Empty(site.Smtp.ReceivedEmail);

            // The refused Triumph lead is back in the undelivered list, so the next run retries
            // it.
            var retried = new FormLeadsTriumphProvider(new FormLeadsTriumphDbContextFactory().CreateDbContext(null)).GetUndeliveredLeads(30);
            Assert.Equal(triumph.ID, Assert.Single(retried).ID);
        }

        [Fact]
        public void SendFailures_AreStored_EmptyRecipientEntryIsStop_NoSmtpServerIsKoAndRetried()
        {
            using var site = new LeadsSite();
            // The trailing ";" leaves an empty recipient entry, which fails the send and stops the
            // lead.
            site.Triumph().QueueLeadInfo(LeadsSite.TriumphLead(30001, TriumphContact(), recipients: "moto@dealer-triumph.it;"));

            site.Triumph().SendUndeliveredLeads();

            var rejected = Assert.Single(site.TriumphLeads());
            // This failure is final: Rejected with "Error while sending message".
            Assert.Equal(FormLeadDeliveryStatus.Rejected, rejected.DeliveryStatus);
            Assert.Contains("Error while sending message", rejected.DeliveryError);

            // With the server stopped, the next sends cannot connect.
            site.Smtp.Stop();
            site.Triumph().QueueLeadInfo(LeadsSite.TriumphLead(30001, TriumphContact()));
            site.Ford().QueueLeadInfo(LeadsSite.FordLead(12345, FormLeadCategory.Preventivo_Nuovo, direct: true));

            // Both queues meet the same connection error.
            site.Triumph().SendUndeliveredLeads();
            site.Ford().SendUndeliveredLeadsToCRM();

            var triumph = site.TriumphLeads()[1];
            // A connection failure leaves the lead Undelivered for both jobs, so it is retried
            // rather than dropped.
            Assert.Equal(FormLeadDeliveryStatus.Undelivered, triumph.DeliveryStatus);
            Assert.Contains("Error trying to connect", triumph.DeliveryError);
            var ford = Assert.Single(site.FordLeads());
            Assert.Equal(FormLeadDeliveryStatus.Undelivered, ford.DeliveryStatus);
            Assert.Contains("Error trying to connect", ford.DeliveryError);
        }
    }
}
