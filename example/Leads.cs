/*
 * Sends sample leads through the two lead integration services, then prints what each receiving
 * server got and the delivery status stored for each lead. DataConnection.SETTING is switched to a
 * new temporary database that holds the lead queues. The method starts an SMTP server, a
 * FordCrmServer and a LeapApiServer, and puts their addresses into LeadIntegrationServiceOptions
 * and EmailOptions in a service collection. Leads are queued first and then sent by the
 * SendUndelivered methods. Finally the method reads the results, clears the SQLite pools, restores
 * the previous variable and deletes the file.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using MimeKit;
using netDumbster.smtp;
using Newtonsoft.Json;
using Stubs;
using Zalrador.Core.Data.DataDbContexts;
using Zalrador.Core.Data.Interfaces;
using Zalrador.Core.Data.Models;
using Zalrador.Core.Data.Providers;
using Zalrador.Core.Services;
using Zalrador.Core.Services.CacheService;
using Zalrador.Core.Services.FordCRM;
using Zalrador.Core.Services.TriumphLeads;
using Zalrador.Core.Services.Vehicles;

namespace Zalrador.Example
{
    public static partial class Program
    {
        /// <summary>
        /// Leads: Ford leads to the FordCRM SOAP service, to LEAP or by e-mail to the dealer; Triumph leads by e-mail.
        /// The leads queue in a database of their own (ZALRADOR_DB pointed at a temporary file for this part).
        /// </summary>
        static partial void Leads(ICacheHandler cache)
        {
            Console.WriteLine("== Leads (FordCRM SOAP, LEAP API, SMTP stand-ins)");
            // The previous value is saved so it can be put back at the end. If it is null,
            // SetEnvironmentVariable with null removes the variable.
            string previousDb = Environment.GetEnvironmentVariable(DataConnection.SETTING);
            // The Guid in "N" format (no hyphens) gives each run its own file.
            string dbFile = Path.Combine(Path.GetTempPath(), $"zalrador-leads-{Guid.NewGuid():N}.db");
            Environment.SetEnvironmentVariable(DataConnection.SETTING, "Data Source=" + dbFile);
            using var smtp = SimpleSmtpServer.Start();
            using var crm = new FordCrmServer();
            using var leap = new LeapApiServer("zalrador-dws", "leap-secret");

            var services = new ServiceCollection();
            services.AddLogging();
            services.Configure<LeadIntegrationServiceOptions>(o =>
            {
                // Queueing and unqueueing are both enabled through a chained assignment.
                o.AllowQueueLeads = o.AllowUnQueueLeads = true;
                o.CrmEndpoint = crm.Url;
                o.LeapLeadUrl = leap.LeadUrl;
                o.LeapTokenUrl = leap.TokenUrl;
                // The client id and secret have to match the two values passed to the
                // LeapApiServer constructor above.
                o.LeapClientId = "zalrador-dws";
                o.LeapClientSecret = "leap-secret";
            });
            services.Configure<EmailOptions>(o =>
            {
                o.smtp = "127.0.0.1";
                // The port is read from the running SMTP server rather than being fixed.
                o.port = smtp.Configuration.Port;
                o.nameFrom = "Zalrador Leads";
                o.mailFrom = "leads@zalrador.it";
            });
            // The singleton keeps one in-memory buffer of LEAP results for the whole provider.
            services.AddSingleton<ILeadsBufferService<LEAPAPISendResult>, LeadsMemoryBufferService<LEAPAPISendResult>>();
            // Every resolution creates new stock and sold contexts.
            services.AddTransient<IVehiclesProvider>(_ => new VehiclesProvider(new VehiclesDbContextFactory().CreateDbContext(null), new VehiclesDbContextFactory().CreateSoldDbContext(null)));
            services.AddTransient<IVehiclesImagesProvider>(sp => new VehiclesImagesProvider(sp.GetRequiredService<IOptions<DataProvidersOptions>>(), new ImagesDbContextFactory().CreateDbContext(null)));
            services.AddTransient<IVehicleServiceMinimalVersion, VehicleServiceMinimalVersion>();
            services.AddTransient<ILEAPFormLeadIntegrationService, LEAPAPIHandler>();
            services.AddScoped<IGTBLeadIntegrationServiceFactory, ELVEDORLeadIntegrationServiceFactory>();
            services.AddScoped<ITriumphLeadIntegrationServiceFactory, TriumphLeadIntegrationServiceFactory>();
            using (var provider = services.BuildServiceProvider())
            using (var scope = provider.CreateScope())
            {
                // From here on VehicleExtensions.Instance is this provider, replacing the one set
                // in Cars.
                VehicleExtensions.Instance = provider;
                // Both factories are registered as scoped, so they are resolved from the scope and
                // not from the root provider.
                var ford = scope.ServiceProvider.GetRequiredService<IGTBLeadIntegrationServiceFactory>().CreateService();
                var triumph = scope.ServiceProvider.GetRequiredService<ITriumphLeadIntegrationServiceFactory>().CreateService();

                // The first lead has SendDirectToDealer false and the second has it true, so the
                // two leads can take different delivery paths.
                ford.QueueLeadInfo(FordLead(FormLeadCategory.Test_Drive_Nuovo, false));
                ford.QueueLeadInfo(FordLead(FormLeadCategory.Preventivo_Nuovo, true));
                triumph.QueueLeadInfo(new FormLead
                {
                    IDDealer = 30001,
                    Sender = "sito@dealer-triumph.it",
                    Recipients = "moto@dealer-triumph.it",
                    Url = "https://www.dealer-triumph.it/contatti",
                    RequestDate = DateTime.Now,
                    ContentData = JsonConvert.SerializeObject(new FormLeadTriumphContentData { nome = "Luca", cognome = "Bianchi", email = "luca@esempio.it", modello_interesse = "Triumph Trident 660", sobject_form = "Richiesta test ride" })
                });

                // The leads are sent only after all three have been queued, so each send call
                // processes the whole queue.
                ford.SendUndeliveredLeadsToCRM();
                triumph.SendUndeliveredLeads();
            }

            foreach (var lead in crm.Service.Leads)
            {
                Console.WriteLine($"CRM received: lead {lead.id} dealer {lead.dealer} campagna {lead.campagna} ({lead.subject}) {lead.nome} {lead.cognome}");
            }
            foreach (var lead in leap.Leads)
            {
                Console.WriteLine($"LEAP received: dealer {lead.SelectToken("LeadSource.DealerCode")} campaign {lead.SelectToken("LeadSource.CampaignCode")} request {lead.SelectToken("LeadSource.ConsumerRequest")} {lead.SelectToken("CustomerInfo.LastName")}");
            }
            // Data holds the raw message text. It is turned back into UTF-8 bytes so MimeKit can
            // parse the headers.
            foreach (var mail in smtp.ReceivedEmail.Select(m => MimeMessage.Load(new MemoryStream(Encoding.UTF8.GetBytes(m.Data)))))
            {
                Console.WriteLine($"SMTP received: to {mail.To} subject \"{mail.Subject}\"");
            }
            // These contexts are opened while the variable still points at the temporary file, so
            // they read the tables the leads were queued in.
            using (var fordLeads = new FormLeadsDbContextFactory().CreateDbContext(null))
            using (var triumphLeads = new FormLeadsTriumphDbContextFactory().CreateDbContext(null))
            {
                foreach (var lead in fordLeads.FormLeads.OrderBy(l => l.ID).ToList())
                {
                    Console.WriteLine($"Ford lead {lead.ID}: {lead.DeliveryStatus} (LEAP result {lead.LEAPResult?.ToString() ?? "-"})");
                }
                foreach (var lead in triumphLeads.FormLeads.OrderBy(l => l.ID).ToList())
                {
                    Console.WriteLine($"Triumph lead {lead.ID}: {lead.DeliveryStatus}");
                }
            }
            // Pooled SQLite connections keep the file open, so they have to be released before it
            // can be deleted.
            SqliteConnection.ClearAllPools();
            // The variable is restored before the file is deleted so that later parts never see
            // the removed path.
            Environment.SetEnvironmentVariable(DataConnection.SETTING, previousDb);
            File.Delete(dbFile);
        }

        /// <summary>
        /// Builds a lead for dealer 12345 with the category cast to its int value.
        /// SendDirectToDealer travels inside the serialized content rather than as a field of the
        /// lead.
        /// </summary>
        private static FormLead FordLead(FormLeadCategory category, bool sendDirectToDealer)
        {
            var data = new FormLeadContentData
            {
                nome = "Mario",
                cognome = "Rossi",
                email = "mario.rossi@esempio.it",
                telefono = "333 123 4567",
                modello_interesse = "Kuga",
                url_referrer = "https://www.dealer-ford.it/kuga?utm_source=google",
                SendDirectToDealer = sendDirectToDealer
            };
            return new FormLead
            {
                IDDealer = 12345,
                CategoryID = (int)category,
                ContentData = JsonConvert.SerializeObject(data),
                Url = "https://www.dealer-ford.it/kuga",
                Sender = "sito@dealer-ford.it",
                Recipients = "vendite@dealer-ford.it",
                RequestDate = DateTime.Now
            };
        }
    }
}
