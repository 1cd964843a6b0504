// Stand-in for the tax authority's TaxCore.API and the V-SDC status endpoint, which can't be had here.
// It issues tokens, serves its configuration and tax rates (TaxCoreTaxRates.json), decrypts and checks audit packages
// with its key (keys/taxcore.*) against the card's certificate (keys/card.crt), accepts audit proofs
// and keeps commands pending until the LPFR reports them done.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web;
using Newtonsoft.Json;
using PribeTo.LPFR.FiscalDomain.Audit;
using PribeTo.LPFR.FiscalDomain.Invoice;

namespace TaxCore.StandIn
{
    public sealed class TaxCoreServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _url;
        private readonly TimeSpan _tokenLifetime;
        private readonly Dictionary<string, DateTime> _tokens = new Dictionary<string, DateTime>();
        private readonly List<Command> _commands = new List<Command>();
        private readonly HashSet<Guid> _handedOut = new HashSet<Guid>();
        private readonly X509Certificate2 _certificate;
        private readonly RSA _key;
        private readonly X509Certificate2 _card;
        private readonly string _uid;
        private readonly string _tin;
        private readonly TaxCoreStatus _taxRates;

        public TaxCoreServer(string url, TimeSpan tokenLifetime)
        {
            _url = url;
            _tokenLifetime = tokenLifetime;
            var keys = Path.Combine(AppContext.BaseDirectory, "keys");
            _certificate = X509Certificate2.CreateFromPemFile(Path.Combine(keys, "taxcore.crt"), Path.Combine(keys, "taxcore.key"));
            _key = _certificate.GetRSAPrivateKey();
            _card = X509CertificateLoader.LoadCertificateFromFile(Path.Combine(keys, "card.crt"));
            var subject = _card.SubjectName.EnumerateRelativeDistinguishedNames()
                .ToDictionary(x => x.GetSingleElementType().Value, x => x.GetSingleElementValue());
            _uid = subject["2.5.4.5"];
            _tin = subject["2.5.4.97"];
            _taxRates = JsonConvert.DeserializeObject<TaxCoreStatus>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "TaxCoreTaxRates.json")));
            _commands.Add(new Command { Type = CommandsType.SetTaxCoreConfiguration, Payload = JsonConvert.SerializeObject(Configuration()), UID = _uid });

            _listener.Prefixes.Add(url);
            _listener.Start();
            Task.Run(Listen);
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private async Task Listen()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                _ = Task.Run(() => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            int status;
            object answer;
            try
            {
                (status, answer) = Answer(context.Request);
            }
            catch (Exception e)
            {
                (status, answer) = (400, e.Message);
            }
            var response = context.Response;
            response.StatusCode = status;
            if (answer != null)
            {
                var bytes = Encoding.UTF8.GetBytes(answer as string ?? JsonConvert.SerializeObject(answer));
                response.ContentType = answer is string ? "text/plain" : "application/json";
                response.OutputStream.Write(bytes, 0, bytes.Length);
            }
            response.Close();
        }

        private (int, object) Answer(HttpListenerRequest request)
        {
            // the LPFR asks for the token at <TaxCoreApi>/api/v3/sdc/token, with a double slash
            var path = Regex.Replace(request.RawUrl.Split('?')[0], "/+", "/").TrimEnd('/').ToLowerInvariant();
            var body = new StreamReader(request.InputStream).ReadToEnd();
            switch (request.HttpMethod + " " + path)
            {
                // The stub issues a token to any caller, without the client certificate
                // authentication the real TaxCore.API requires from the Secure Element's
                // certificate over TLS.
                case "GET /api/v3/sdc/token": return (200, NewToken());
                case "GET /api/v3/encryption-certificate": return (200, Convert.ToBase64String(_certificate.RawData));
                case "GET /api/v3/status": return (200, Status());
            }

            lock (_tokens)
            {
                var token = request.Headers["TaxCoreAuthenticationToken"];
                if (token == null || !_tokens.TryGetValue(token, out var expiresAt) || expiresAt < DateTime.Now)
                    return (401, null);
            }

            switch (request.HttpMethod + " " + path)
            {
                case "GET /api/v3/configuration": return (200, Configuration());
                case "GET /api/v3/tax-rates": return (200, new { _taxRates.currentTaxRates, _taxRates.allTaxRates });
                case "POST /api/v3/sdc/audit": return (200, Audit(body));
                case "POST /api/v3/sdc/audit-proof": return AuditProof(body) ? (200, null) : (400, "Audit request payload not issued by a card of TaxCore.");
                case "GET /api/v3/sdc/commands":
                    lock (_commands)
                        return (200, _commands.ToList());
            }

            if (request.HttpMethod == "PUT" && path.StartsWith("/api/v3/sdc/commands/"))
            {
                lock (_commands)
                    return _commands.RemoveAll(c => c.CommandId.ToString() == path.Split('/').Last()) > 0 ? (200, null) : (404, null);
            }

            return (404, null);
        }

        private object NewToken()
        {
            var token = Guid.NewGuid().ToString("N");
            var expiresAt = DateTimeOffset.Now.Add(_tokenLifetime);
            lock (_tokens)
                _tokens[token] = expiresAt.LocalDateTime;
            return new { token, expiresAt = expiresAt.ToString("o") };
        }

        private object Configuration()
        {
            return new
            {
                OrganizationName = "TaxCore stand-in",
                ServerTimeZone = "Central Europe Standard Time",
                Street = "Bulevar 1",
                City = "Beograd",
                Country = "RS",
                Endpoints = new { TaxpayerAdminPortal = _url, TaxCoreApi = _url, Vsdc = _url, Root = _url + "v/?vl=" },
                EnvironmentName = "TaxCore stand-in " + _url,
                Logo = "",
                NtpServer = "",
                SupportedLanguages = new[] { "sr-Latn-RS" }
            };
        }

        /// <summary>
        /// Make, model and versions are fixed texts here; a real V-SDC reports its own.
        /// </summary>
        private TaxCoreStatus Status()
        {
            return new TaxCoreStatus
            {
                sdcDateTime = DateTime.Now,
                make = "TaxCore stand-in",
                model = "V-SDC stand-in",
                protocolVersion = "3.0",
                softwareVersion = "stand-in 1.0",
                hardwareVersion = "stand-in 1.0",
                taxCoreApi = _url,
                currentTaxRates = _taxRates.currentTaxRates,
                allTaxRates = _taxRates.allTaxRates
            };
        }

        private object Audit(string body)
        {
            AuditDataStatus status;
            try
            {
                var package = JsonConvert.DeserializeObject<AuditPackage>(body);
                using (var aes = Aes.Create())
                {
                    aes.Key = _key.Decrypt(Convert.FromBase64String(package.Key), RSAEncryptionPadding.Pkcs1);
                    var iv = _key.Decrypt(Convert.FromBase64String(package.Iv), RSAEncryptionPadding.Pkcs1);
                    var json = Encoding.UTF8.GetString(aes.DecryptCbc(Convert.FromBase64String(package.Payload), iv));
                    status = Check(JsonConvert.DeserializeObject<RequestResponseDokumentacija>(json));
                }
            }
            catch (Exception)
            {
                status = AuditDataStatus.InvalidAuditPackage;
            }

            // a verified package's answer hands out the pending commands that no earlier answer did
            lock (_commands)
                return new { status = (int)status, commands = status == AuditDataStatus.InvoiceVerified ? _commands.Where(c => _handedOut.Add(c.CommandId)).ToList() : new List<Command>() };
        }

        private AuditDataStatus Check(RequestResponseDokumentacija invoice)
        {
            var request = invoice.request;
            var result = invoice.result;
            if (result.signedBy != _uid)
                return AuditDataStatus.CertificateNotOfficiallyIssued;
            if (result.tin != _tin)
                return AuditDataStatus.WrongTIN;
            if (request.Payment == null || request.Payment.Count == 0)
                return AuditDataStatus.NoPaymentData;
            var labels = _taxRates.allTaxRates.SelectMany(r => r.taxCategories).SelectMany(c => c.taxRates).Select(r => r.label);
            if (result.taxItems.Any(t => !labels.Contains(t.label)))
                return AuditDataStatus.TaxRateLabelNotExists;

            // what the card signed: the payload's header (its date is in the verification URL's data), the counters and the internal data
            var urlData = Convert.FromBase64String(HttpUtility.ParseQueryString(new Uri(result.verificationUrl).Query)["vl"]);
            var counters = BigEndian((ulong)result.transactionTypeCounter, 4).Concat(BigEndian((ulong)result.totalCounter, 4)).ToArray();
            var internalData = Convert.FromBase64String(result.encryptedInternalData);
            var signed = urlData.Skip(33).Take(8)
                .Concat(RightAligned(result.tin)).Concat(RightAligned(request.buyerId))
                .Concat(new[] { (byte)request.invoiceType, (byte)request.transactionType })
                .Concat(BigEndian((ulong)Math.Round(result.totalAmount * 10000, MidpointRounding.AwayFromZero), 7))
                .Concat(counters).Concat(internalData).ToArray();
            if (!_card.GetRSAPublicKey().VerifyData(signed, Convert.FromBase64String(result.signature), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1))
                return AuditDataStatus.SignatureIsInvalid;
            if (!_key.Decrypt(internalData, RSAEncryptionPadding.Pkcs1).Take(8).SequenceEqual(counters))
                return AuditDataStatus.InvoiceDataEncryptedWrong;

            return AuditDataStatus.InvoiceVerified;
        }

        // an audit request payload that this card could have issued: it decrypts with TaxCore's key and names the card
        private bool AuditProof(string body)
        {
            var arp = Convert.FromBase64String(JsonConvert.DeserializeObject<AuditProofRequest>(body).AuditRequestPayload);
            byte[] request;
            try
            {
                request = _key.Decrypt(arp, RSAEncryptionPadding.Pkcs1);
            }
            catch (CryptographicException)
            {
                return false;
            }
            if (Encoding.ASCII.GetString(request, 0, 8) != _uid)
                return false;

            var proof = Convert.ToBase64String(arp.Concat(_key.SignData(arp, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)).ToArray());
            lock (_commands)
            {
                if (_commands.All(c => c.Payload != proof))
                    _commands.Add(new Command { Type = CommandsType.ForwardProofOfAudit, Payload = proof, UID = _uid });
            }
            return true;
        }

        private static byte[] RightAligned(string text)
        {
            var bytes = new byte[20];
            if (!string.IsNullOrEmpty(text))
                Encoding.ASCII.GetBytes(text).CopyTo(bytes, 20 - text.Length);
            return bytes;
        }

        private static byte[] BigEndian(ulong value, int length)
        {
            return BitConverter.GetBytes(value).Reverse().Skip(8 - length).ToArray();
        }
    }
}
