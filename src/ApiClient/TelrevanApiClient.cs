namespace Fennonia.TELREVAN.ApiClient
{
    using System;
    using System.Net;

    using Newtonsoft.Json;

    using RestSharp;

    using PribeTo.LPFR.FiscalDomain;
    using PribeTo.LPFR.FiscalDomain.Invoice;

    using Fennonia.TELREVAN.Agent;

    /// <summary>Klijent za API TaxCore-a</summary>
    public sealed class TelrevanApiClient
    {
        /// <summary>
        /// Konstruktor
        /// </summary>
        public TelrevanApiClient()
        {
            // The base URI is read once, here. A change in config.ini takes effect only in a new
            // client.
            TelrevanClient = new RestClient(UcitavanjeConfiga.VratiBaseUriApija());
        }

        // Klijent za TELREVAN
        /// <summary>
        ///     Gets the TELREVAN client.
        /// </summary>
        /// <value>
        ///     The TELREVAN client.
        /// </value>
        private RestClient TelrevanClient { get; }

        /// <summary>Izvrši API poziv</summary>
        /// <typeparam name="T">Povratni tip</typeparam>
        /// <param name="apiMethod">API metod u klijent aplikaciji</param>
        /// <returns>Povratna vrednost tipa T</returns>
        /// <exception cref="Exception">Ukoliko je došlo do greške prilikom izvršavanja poziva</exception>
        private T GetRestCall<T>(string apiMethod)
            where T : new()
        {
            // The method name is used as a path under the base URI, after a leading slash.
            var req = new RestRequest("/" + apiMethod);
            var res = TelrevanClient.Execute(req);

            if (!res.IsSuccessful)
                throw new Exception(OpisGreske(res));

            // Only a null body falls back to a new T, which is why T needs a parameterless
            // constructor.
            return res.Content != null ? JsonConvert.DeserializeObject<T>(res.Content) : new T();
        }

        /// <summary>Opis neuspelog poziva: greška veze, ili status i telo odgovora</summary>
        private static string OpisGreske(IRestResponse res)
        {
            // A failed connection gives the transport exception's message. Otherwise the message
            // is the numeric status and the body, e.g. "404 " for a 404 with an empty body.
            return res.ErrorException?.Message ?? $"{(int)res.StatusCode} {res.Content}";
        }

        /// <summary>Šalje zahtev za status Agenta</summary>
        /// <returns>Status Agenta</returns>
        public AgentStatus GetAgentStatus()
        {
            return GetRestCall<AgentStatus>(ApiClientSettings.AgentStatusApiMethod);
        }


        /// <summary>Šalje zahtev za status TaxCore-a</summary>
        /// <returns>Status TaxCore-a</returns>
        public TaxCoreStatus GetStatus()
        {
            return GetRestCall<TaxCoreStatus>(ApiClientSettings.StatusTaxCoreApiMethod);
        }

       
        /// <summary>Šalje zahtev za dohvatanje parametara okruženja</summary>
        /// <returns><see cref="EnvironmentParameters"/></returns>
        public EnvironmentParameters GetEnvParameters()
        {
            return GetRestCall<EnvironmentParameters>(ApiClientSettings.EnvParamsApiMethod);
        }

        /// <summary>Šalje zahtev za registraciju računa</summary>
        /// <param name="ir">Račun za registraciju</param>
        /// <param name="requestId">Id zahteva za registraciju</param>
        /// <returns>Rezultat registracije računa</returns>
        public InvoiceResponse PosaljiInvoice(InvoiceRequestDto ir, string requestId)
        {
            var req = new RestRequest("/api/v3/Invoices");
            // The RequestId header carries the caller's id for this registration.
            req.AddHeader("RequestId", requestId);
            // The invoice is serialized here with Json.NET, so its default settings decide the
            // field names sent.
            var s = JsonConvert.SerializeObject(ir);
            req.AddJsonBody(s);
            try
            {
                var res = TelrevanClient.Post(req);
                if (!res.IsSuccessful)
                    throw new Exception(res.ErrorException?.Message ?? res.Content);
                // A null body returns null rather than an empty response.
                return res.Content != null ? JsonConvert.DeserializeObject<InvoiceResponse>(res.Content) : null;
            }
            catch (Exception exception)
            {
                // The exception is written to the console and rethrown, so the caller still
                // receives it. The same holds in the methods below.
                Console.WriteLine(exception);
                throw;
            }

        }

        /// <summary>Šalje zahtev za VratiDetaljeSertifikata</summary>
        /// <returns>Status Agenta</returns>
        public string VratiDetaljeSertifikata()
        {
            var req = new RestRequest("/AgentStatus");
            req.AddHeader("Authorization", "<authorization-token>");
            try
            {
                var res = TelrevanClient.Get(req);
                if (!res.IsSuccessful)
                    throw new Exception(OpisGreske(res));
                // The raw body of /AgentStatus is returned without parsing.
                return res.Content;
            }
            catch (Exception exception)
            {
                Console.WriteLine(exception);
                throw;
            }

        }
        /// <summary>
        /// Resetuje se pametna kartica
        /// </summary>
        public void ResetSmartCard()
        {
            try
            {
                var req = new RestRequest("/api/v3/ResetSmartCard");
                // This is a POST with no body. Only success is checked and nothing is returned.
                var res = TelrevanClient.Post(req);
                if (!res.IsSuccessful)
                    throw new Exception(OpisGreske(res));
            }
            catch (Exception exception)
            {
                Console.WriteLine(exception);
                throw;
            }
        }
        /// <summary>
        /// Šaljem PIN internet karte Taxcore serveru
        /// </summary>
        /// <param name="pin">PIN Internet karte </param>
        /// <returns>Odgovor servera</returns>
        public string PosaljiPIN(string pin)
        {
            var req = new RestRequest("/api/v3/pin");
            // The PIN is the whole request body, sent with a JSON content type and not wrapped in
            // an object.
            req.AddParameter("application/json", pin, ParameterType.RequestBody);
            try
            {
                var res = TelrevanClient.Post(req);
                if (!res.IsSuccessful)
                    throw new Exception(OpisGreske(res));
                return res.Content;
            }
            catch (Exception exception)
            {
                Console.WriteLine(exception);
                throw;
            }

        }
        /// <summary>
        /// Šalje zahtev za status
        /// </summary>
        /// <returns>Odgovor servera</returns>
        public string VratiStatus()
        {
            var req = new RestRequest("/api/v3/Status");
            try
            {
                var res = TelrevanClient.Get(req);
                if (!res.IsSuccessful)
                    throw new Exception(OpisGreske(res));
                return res.Content;
            }
            catch (Exception exception)
            {
                Console.WriteLine(exception);
                throw;
            }

        }
        /// <summary>
        /// Provera zdravlja Aplikacije
        /// </summary>
        /// <returns>"Ok" ukoliko je odgovor uspešan, inače null</returns>        
        public string ProveriStatusApija()
        {
            var req = new RestRequest("/api/v3/Attention");
            try
            {
                var res = TelrevanClient.Get(req);
                // Only 400 throws and only 200 gives "Ok". Any other status, including a failed
                // connection, returns null.
                if (res.StatusCode == HttpStatusCode.BadRequest)
                    throw new Exception(OpisGreske(res));
                if (res.StatusCode == HttpStatusCode.OK)
                    return "Ok";
            }
            catch (Exception exception)
            {
                Console.WriteLine(exception);
                throw;
            }
            return null;
        }
        /// <summary>
        /// Provera da li je mašina je inicijalizovana.
        /// </summary>
        /// <returns>"Ok" ukoliko je odgovor uspešan, inače null</returns>
        public string InitSdc()
        {
            // This sends GET to InitializeSdc. NotInitializedSdc sends POST to the same path. Both
            // map statuses the same way as ProveriStatusApija.
            var req = new RestRequest("/api/v3/InitializeSdc");
            try
            {
                var res = TelrevanClient.Get(req);
                if (res.StatusCode == HttpStatusCode.BadRequest)
                    throw new Exception(OpisGreske(res));
                if (res.StatusCode == HttpStatusCode.OK)
                    return "Ok";
            }
            catch (Exception exception)
            {
                Console.WriteLine(exception);
                throw;
            }
            return null;
        }
        /// <summary>
        /// Inicijalizacija mašine.
        /// </summary>
        /// <returns>"Ok" ukoliko je odgovor uspešan, inače null</returns>
        public string NotInitializedSdc()
        {
            var req = new RestRequest("/api/v3/InitializeSdc");
            try
            {
                var res = TelrevanClient.Post(req);
                if (res.StatusCode == HttpStatusCode.BadRequest)
                    throw new Exception(OpisGreske(res));
                if (res.StatusCode == HttpStatusCode.OK)
                    return "Ok";
            }
            catch (Exception exception)
            {
                Console.WriteLine(exception);
                throw;
            }
            return null;
        }
    }
}
