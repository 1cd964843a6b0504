/*
 * Configures the web API host: it registers MVC controllers, Swagger, four recurring background
 * services, a shared semaphore and a lazily built application state, plus Autofac bindings for the
 * logger, storage, card reader and tax-service client. Configure then builds the request pipeline
 * and starts the recurring tasks. It then loads the configuration and tax rates saved on disk,
 * refreshes each from the remote API, tries a network time sync and logs startup. Each remote
 * refresh runs only when a local copy already exists. The state object is shared by every consumer
 * as a singleton, so values set here are seen everywhere.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using Autofac;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.OpenApi.Models;
using Newtonsoft.Json;
using PCSC;
using PribeTo.LPFR.Api.BackgroundTasks;
using PribeTo.LPFR.Api.Contracts;
using PribeTo.LPFR.Api.Model.Configuration;
using PribeTo.LPFR.Api.Poreska;
using PribeTo.LPFR.Api.Utils;
using PribeTo.SmartCardReader.Interfaces;
using PribeTo.SmartCardReader.Models;
using PribeTo.SmartCardReader.Services;

namespace PribeTo.LPFR.Api
{
    public class Startup
    {
        public Startup(IConfiguration configuration)
        {
            Configuration = configuration;
        }

        private IConfiguration Configuration { get; }

        // This method gets called by the runtime. Use this method to add services to the container.
        public void ConfigureServices(IServiceCollection services)
        {
            services.AddControllers();
            services.AddSwaggerGen(c =>
            {
                c.SwaggerDoc("v1", new OpenApiInfo { Title = "PribeTo.LPFR.Api", Version = "v1" });
            });

            // A single shared semaphore with a count of one and a maximum of one, so at most one
            // holder at a time among the components that resolve it.
            services.AddSingleton(new SemaphoreSlim(1, 1));

            services.AddSingleton<AuditService>();
            
            services.AddSingleton<TaxUpdateService>();
            services.AddSingleton<MaintenanceService>();
            services.AddSingleton<TimeZoneShiftService>();

            // The factory runs on the first resolve of IAppState, which here is Configure's
            // parameter list, so the card reader is queried for certificate details at startup.
            services.AddSingleton<IAppState>(AppStateBuilder);
        }

        /// <summary>
        /// Defaults are set first and configuration binding overlays them; keys missing from the
        /// "AppState" section keep these defaults.
        /// </summary>
        private static IAppState AppStateBuilder(IServiceProvider provider)
        {
            var configuration = provider.GetRequiredService<IConfiguration>();
            var cardReaderService = provider.GetRequiredService<ICardReaderService>();
            var certInfo = cardReaderService.GetCertDetails();
            // The drive root of the executable's folder, for example "C:\" when the app runs from
            // "C:\Apps\Lpfr".
            string pathRoot = Path.GetPathRoot(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
            var state = new AppState
            {
                CertificateDetails = certInfo,
                SettingsJson = new Settings
                {
                    Mrc = "5J-0001-",
                    Testing = false,
                    StorageRootFolder = pathRoot,
                    Version = "1.0.0.0",
                    CheckLimit = true,
                    BackupLogLocation = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "/arhiva/",
                    LogTimeLimit = 7
                }
            };
            // get appstate from Appsetings.json
            configuration.Bind("AppState", state);
            state.AgentVerifikovao = false; // only the licensed Agent's verification sets it, never a setting

            return state;
        }

        // This method gets called by the runtime. Use this method to configure the HTTP request pipeline.
        public void Configure(IApplicationBuilder app, IWebHostEnvironment env, IStorage storage, ITaxCoreApi api, IAppState state, AuditService auditService, TaxUpdateService taxUpdateService, MaintenanceService maintenanceService, TimeZoneShiftService timeZoneShiftService, ILogger logger)
        {
            // Detailed exception pages are shown only in Development.
            if (env.IsDevelopment())
            {
                app.UseDeveloperExceptionPage();
            }

            // Swagger is served in Development and Production but not in any other environment,
            // such as Staging.
            if (env.IsDevelopment() || env.IsProduction())
            {
                app.UseSwagger();
                app.UseSwaggerUI(c => c.SwaggerEndpoint("/swagger/v1/swagger.json", "PribeTo.LPFR.Api v1"));
            }



            // Routing must come before authorization and endpoints so both can see the selected
            // endpoint.
            app.UseRouting();

            app.UseAuthorization();

            app.UseEndpoints(endpoints => { endpoints.MapControllers(); });

            // start service updates
            auditService.StartRecurringTask();
            taxUpdateService.StartRecurringTask();
            maintenanceService.StartRecurringTask();
            timeZoneShiftService.StartRecurringTask();

            // Set after the services start, so a recurring task that runs immediately sees no
            // value here until this line has run.
            state.ExecutionPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            //get configuration from the file
            {
                var configurationContent = storage.LoadConfiguration();
                // Without a saved file nothing is loaded and the remote API is not queried;
                // .Result blocks startup until the remote call finishes.
                if (configurationContent != null)
                {
                    // The saved copy is applied first, so the state stays configured when the
                    // remote call returns null.
                    state.SetConfiguration(JsonConvert.DeserializeObject<TaxCoreCfg>(configurationContent));
                    //update configuration from TC and save locally
                    var configurationUpdated = api.Configuration().Result;
                    if (configurationUpdated != null)
                    {
                        // The raw remote JSON is saved unchanged before it is parsed into the
                        // state.
                        storage.SaveConfiguration(configurationUpdated);
                        state.SetConfiguration(JsonConvert.DeserializeObject<TaxCoreCfg>(configurationUpdated));
                    }
                }
            }

            // get taxRates from the file
            {
                var taxRatesContent = storage.LoadTaxRates();

                if (taxRatesContent != null)
                {
                    state.SetTaxRates(JsonConvert.DeserializeObject<TaxCoreTaxes>(taxRatesContent));
                    //update taxrates from TC and save locally
                    var taxRatesUpdated = api.TaxRates().Result;

                    if (taxRatesUpdated != null)
                    {
                        // Unlike the configuration, tax rates are saved as a parsed object, so the
                        // same JSON is deserialized twice, once for storage and once for the
                        // state.
                        storage.SaveTaxRates(JsonConvert.DeserializeObject<TaxCoreTaxes>(taxRatesUpdated));
                        state.SetTaxRates(JsonConvert.DeserializeObject<TaxCoreTaxes>(taxRatesUpdated));
                    }
                }

            }

            // sync time with time server if it is available
            // hack say that this local time is sdctime
            {
                var ntp = api.GetNetworkTime();
                // Only the missing case is logged here; the sync below runs only when a value
                // exists.
                if (!ntp.HasValue)
                    logger.Write(Log.Info("NTP Server Sync", "NtpServer not available", $"Tried at: {DateTime.Now}"));

                if (ntp != null)
                {
                    // A result whose year is 1900 is not applied, and SdcDateTime keeps its
                    // current value.
                    if (ntp.Value.Year != 1900)
                    {
                        logger.Write(Log.Debug("NTP Server Sync", $"Syncing local : {state.SdcDateTime} to server time {ntp.Value:G}", ""));
                        state.SdcDateTime = ntp.Value;
                    }
                }

                logger.Write(Log.Info("NTP Server Sync", $"Finished at: {DateTime.Now}", ""));
            }

            // Log application startup time and version
            {
                // The version comes from assembly metadata, not from Settings.Version.
                logger.Write(Log.Info("Startup", $"LPFR started with version : {Assembly.GetExecutingAssembly().GetName().Version}", $"at {state.SdcDateTime}"));
            }
        }

        // ConfigureContainer is where you can register things directly
        // with Autofac. This runs after ConfigureServices so the things
        // here will override registrations made in ConfigureServices.
        // Don't build the container; that gets done for you by the factory.
        public void ConfigureContainer(ContainerBuilder builder)
        {
            // Only FileLogger and Audit are single instances; Autofac creates a new instance of
            // every other type here for each dependency that needs it.
            builder.RegisterType<FileLogger>().As<ILogger>().SingleInstance();
            builder.RegisterType<TimeZoneShift>().As<IRuntimeServiceActivator>();
            // Every IPoreskaConnection is resolved as TestPoreskaConnection, whatever the Testing
            // setting says.
            builder.RegisterType<TestPoreskaConnection>().As<IPoreskaConnection>();
            builder.RegisterType<ApduCommandService>().As<IApduCommandService>();
            builder.RegisterType<ContextFactory>().As<IContextFactory>();
            builder.RegisterType<CardReaderService>().As<ICardReaderService>();
            builder.RegisterType<SmartCardHelper>().As<ISmartCardHelper>();
            builder.RegisterType<TaxCoreApi>().As<ITaxCoreApi>();
            builder.RegisterType<JsonFileStorage>().As<IStorage>();
            builder.RegisterType<LiteDbAuditStorage>().As<IAuditStorage>();
            builder.RegisterType<Audit>().As<IAudit>().SingleInstance();
        }
    }
}
