/*
 * Holds the shared mutable state of the fiscal API: PIN and flags, card certificate details,
 * configuration, tax rates, last invoice data and a cached auth token. A one-second timer keeps
 * moving SdcDateTime forward from its current value, so any value assigned later keeps ticking.
 * Certificate details come from a card reader service that is taken once. Getting a token needs
 * those details, a verified PIN and Configuration. It then gives the PIN to the card key, fetches
 * a token with the client certificate, and caches it until it expires.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Timers;
using Newtonsoft.Json;
using PribeTo.LPFR.Api.Contracts;
using PribeTo.LPFR.Api.Model.Configuration;
using PribeTo.LPFR.FiscalDomain.Audit;
using PribeTo.SmartCardReader;
using PribeTo.SmartCardReader.Interfaces;
using PribeTo.SmartCardReader.Models;

namespace PribeTo.LPFR.Api.Utils
{
    public sealed class AppState : IAppState
    {
        /// <summary>
        /// Set only through SetCardReaderService; GetCertDetails reads through it.
        /// </summary>
        private ICardReaderService _readerService;

        public AppState()
        {

            Errors = new List<string>();
            Pin = "";
            PinVerified = false;
            SdcInitialized = false;
            SmartCardInserted = true;
            // Elapsed runs on a thread-pool thread and adds one second per tick.
            var timer = new Timer(1000);
            timer.AutoReset = true;
            timer.Elapsed += ElapsedHandler;
            timer.Start();
            // Assigned after Start; the first tick comes about a second later.
            SdcDateTime = DateTime.Now;
        }

        private void ElapsedHandler(object sender, ElapsedEventArgs e)
        {
            SdcDateTime = SdcDateTime.AddSeconds(1);
        }

        /// <summary>
        /// Only takes effect while no details are loaded. Later calls are ignored even with a
        /// different service, and the service is then never stored.
        /// </summary>
        public void SetCardReaderService(ICardReaderService service)
        {
            if (CertificateDetails != null)
            {
                return;
            }

            _readerService = service;
            CertificateDetails = _readerService.GetCertDetails();
        }

        public DateTime SdcDateTime { get; set; }
        public string Pin { get; set; }
        public bool PinVerified { get; set; }
        public bool SmartCardInserted { get; set; }
        public bool SdcInitialized { get; set; }
        public string ExecutionPath { get; set; }
        public AuthToken Token { get; set; }
        public CertDetailsModel CertificateDetails { get; set; }
        public List<string> Errors { get; set; }
        public bool AuditRequired { get; set; }

        public void SetConfiguration(TaxCoreCfg taxCfg)
        {
            Configuration = taxCfg;
        }

        public void SetTaxRates(TaxCoreTaxes taxRates)
        {
            TaxRates = taxRates;
        }

        public string LastInvoiceNumber { get; set; }
        public DateTime LastSentPackage { get; set; }
        public string LastPrintedInvoice { get; set; }
        public bool AgentVerifikovao { get; set; }
        public TaxCoreTaxes TaxRates { get; set; }
        public TaxCoreCfg Configuration { get; set; }
        public Settings SettingsJson { get; set; }

        /// <summary>
        /// Returns the cached token while its expiry is after local now; otherwise it fetches and
        /// parses a JSON body with token and expiresAt fields.
        /// </summary>
        public AuthToken GetToken()
        {
            if (Token != null && Token.ExpireAt > DateTime.Now)
            {
                return Token;
            }
            
            var tokenResult = RetrieveToken();

            var tokenObject = JsonConvert.DeserializeObject<dynamic>(tokenResult);
            var token = (string)tokenObject.token;
            // expiresAt is formatted and parsed with the invariant culture, so the result does not
            // depend on machine locale.
            DateTime expiresAt = DateTime.Parse(tokenObject.expiresAt.ToString(CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);

            Token = new AuthToken(token, expiresAt);

            return Token;
            
        }
        
        /// <summary>
        /// Loads lazily and caches. It throws if the details are absent and no reader service has
        /// been set.
        /// </summary>
        public CertDetailsModel GetCertDetails()
        {
            if (CertificateDetails != null)
            {
                return CertificateDetails;
            }
            
            if (_readerService == null)
            {
                throw new ArgumentException("CardReaderService not set.");
            }
            
            CertificateDetails = _readerService.GetCertDetails();

            return CertificateDetails;
        }

        /// <summary>
        /// Every failure inside is rethrown as InvalidOperationException, with the original message
        /// and stack trace as text.
        /// </summary>
        private string RetrieveToken()
        {
            try
            {
                if (CertificateDetails == null)
                {
                    throw new ArgumentException("Certificate Details not loaded.");
                }

                string searchString = CertificateDetails.CommonName;
                // Uses CommonName as stored, without the quote stripping that ApiUtil applies.
                var x509Certificate2 = ByteUtil.GetClientCertificate(searchString);

                if (x509Certificate2 == null)
                {
                    throw new ArgumentException("Certificate with name " + searchString + " not loaded from local storage.");
                }
                
                if (!PinVerified || string.IsNullOrEmpty(Pin))
                {
                    throw new ArgumentException("Cannot retrieve token because PIN is not verified.");    
                }
                using (RSA rsa = x509Certificate2.GetRSAPrivateKey())
                {
                    // The PIN is only applied when the key is CNG-backed; otherwise the request
                    // goes on without setting it.
                    var cng = rsa as RSACng;
                    if (cng != null)
                    {
                        byte[] pinArray;
                        // The native property expects a UTF-16 string ending in a null character.
                        // A PIN like "1234" becomes 8 bytes plus 2 zero bytes, 10 in all.
                        if (Pin[Pin.Length - 1] == 0)
                        {
                            pinArray = Encoding.Unicode.GetBytes(Pin);
                        }
                        else
                        {
                            pinArray = new byte[Encoding.Unicode.GetByteCount(Pin) + 2];
                            Encoding.Unicode.GetBytes(Pin, 0, Pin.Length, pinArray, 0);
                        }

                        CngProperty pinProperty = new CngProperty("SmartCardPin", pinArray, CngPropertyOptions.None);
                        cng.Key.SetProperty(pinProperty);
                    }
                }
                // Configuration must have been set through SetConfiguration, or this throws and is
                // wrapped below.
                string url = Configuration.Endpoints.TaxCoreApi + EndpointUrls.Token;

                var webRequest = (HttpWebRequest)WebRequest.Create(url);
                webRequest.ClientCertificates.Add(x509Certificate2);

                webRequest.Method = "GET";
                webRequest.Headers.Add("Accept", "application/json");
                webRequest.Headers.Add("Content-Type", "application/json");

                // GetResponse throws WebException on a non-success status, which the catch wraps.
                using (var webResponse = (HttpWebResponse)webRequest.GetResponse())
                {
                    using (var responseStream = webResponse.GetResponseStream())
                    {
                        using (var reader = new StreamReader(responseStream))
                        {
                            string response = reader.ReadToEnd();
                            return response;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException(ex.Message + " " + ex.StackTrace);
            }
        }
    }
}
