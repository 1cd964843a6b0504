/*
 * Builds and runs a generic host that uses Autofac as its service container, runs as a Windows
 * service, serves the web API configured by Startup and also runs the Worker background service.
 * Event-log output goes under a fixed log name and source name.
 */
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging.EventLog;

namespace PribeTo.LPFR.Api
{
    public class Program
    {
        public static void Main(string[] args)
        {
            
            // Run blocks until the host shuts down.
            CreateHostBuilder(args).Build().Run();

        }

        private static IHostBuilder CreateHostBuilder(string[] args) =>
            Host.CreateDefaultBuilder(args)
                .UseServiceProviderFactory(new Autofac.Extensions.DependencyInjection.AutofacServiceProviderFactory())
                .ConfigureServices(services =>
                {
                    services.Configure<EventLogSettings>(config =>
                    {
                        config.LogName = "PribeTo Service";
                        config.SourceName = "PribeTo Service Source";
                    });
                    
                    services.AddHostedService<Worker>();
                })
                .ConfigureWebHostDefaults(webBuilder =>
                {
                    
                    webBuilder.UseStartup<Startup>();
                })
                .UseWindowsService();


    }
}
