/*
 * Helpers here post and get through clients created from the factory, resolve the app's registered
 * services and poll until a condition holds. Settings is the hook through which subclasses add
 * configuration. ConfigureWebHost adds the storage folder to those settings and layers the result
 * over the app's own configuration sources.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using PribeTo.LPFR.Api;
using PribeTo.LPFR.Api.Contracts;
using PribeTo.LPFR.FiscalDomain.Invoice;

namespace PribeTo.LPFR.Tests.Api
{
    /// <summary>The LPFR's own Startup, hosted in process with its own storage folder.</summary>
    public class LpfrHost : WebApplicationFactory<Program>
    {
        /// <summary>
        /// Created once per host instance and ending in a slash, so tests append file and folder
        /// names directly.
        /// </summary>
        public string Storage { get; } = Directory.CreateTempSubdirectory("lpfr").FullName + "/";

        protected virtual Dictionary<string, string> Settings => new Dictionary<string, string>();

        protected override void ConfigureWebHost(IWebHostBuilder builder)
        {
            // Settings builds a new dictionary on each read, so it is read once and the storage
            // key is added to that copy.
            var settings = Settings;
            settings["AppState:SettingsJson:StorageRootFolder"] = Storage;
            builder.ConfigureAppConfiguration(c => c.AddInMemoryCollection(settings));
        }

        /// <summary>
        /// Resolved on each access; reading Services starts the host if it is not running yet.
        /// </summary>
        public IAppState State => Services.GetRequiredService<IAppState>();

        public T Get<T>() => Services.GetRequiredService<T>();

        public string Post(string path, string body, string requestId = null)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, path) { Content = new StringContent(body, Encoding.UTF8, "application/json") };
            if (requestId != null)
                request.Headers.Add("RequestId", requestId);
            // A new client for each call, blocking on the result. The body is returned whatever
            // the status code, so refusals come back as plain text.
            return CreateClient().SendAsync(request).Result.Content.ReadAsStringAsync().Result;
        }

        /// <summary>
        /// Unlike Post, GetStringAsync throws on a non-success status.
        /// </summary>
        public string GetString(string path) => CreateClient().GetStringAsync(path).Result;

        /// <summary>The licensed Agent's verification, set on the host's own state (nothing in the product sets it), and the PIN.</summary>
        public void VerifyAgentAndPin()
        {
            State.AgentVerifikovao = true;
            Xunit.Assert.Equal("0100", Post("api/v3/pin", "1234"));
        }

        public InvoiceResponse Fiscalise(string requestId) =>
            Newtonsoft.Json.JsonConvert.DeserializeObject<InvoiceResponse>(Post("api/v3/invoices", Sale, requestId));

        /// <summary>
        /// Reads every 100 ms until done holds or the time runs out, and returns the last value
        /// either way, so callers assert on it.
        /// </summary>
        public static T Eventually<T>(Func<T> read, Func<T, bool> done, int seconds = 10)
        {
            var until = DateTime.Now.AddSeconds(seconds);
            var value = read();
            while (!done(value) && DateTime.Now < until)
            {
                Thread.Sleep(100);
                value = read();
            }
            return value;
        }

        /// <summary>
        /// Two items, 2 × 50 under Ђ and 1 × 120 under Е, totalling 220 and paid with 300 in cash.
        /// </summary>
        public const string Sale = @"{""invoiceType"":""Normal"",""transactionType"":""Sale"",""cashier"":""Ana"",
            ""options"":{""omitQRCodeGen"":""0"",""omitTextualRepresentation"":""0""},
            ""payment"":[{""amount"":300,""paymentType"":""Cash""}],
            ""items"":[{""gtin"":""12345678"",""name"":""Hleb"",""quantity"":2,""unitPrice"":50,""totalAmount"":100,""labels"":[""Ђ""]},
                       {""name"":""Mleko"",""quantity"":1,""unitPrice"":120,""totalAmount"":120,""labels"":[""Е""]}]}";
    }
}
