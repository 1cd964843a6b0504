/*
 * Wraps the tax authority's HTTP API, the status endpoint of the configured Vsdc host, and an NTP
 * time query. Most calls hand the card reader service to the shared app state first, then fetch a
 * token from it and send that token in the TaxCoreAuthenticationToken header.
 * EncryptionCertificate and VpfrStatus send no token. Failures are caught and logged, then turned
 * into false, null or an empty string, depending on the method. Notify is the exception: it
 * rethrows. Notify sends per-command acknowledgements through CommandNotify and returns the ones
 * that did not succeed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using PribeTo.LPFR.Api.Contracts;
using PribeTo.LPFR.Api.Utils;
using PribeTo.LPFR.FiscalDomain.Audit;
using PribeTo.SmartCardReader.Interfaces;

namespace PribeTo.LPFR.Api.Poreska
{
    public sealed class TaxCoreApi : ITaxCoreApi
    {
        private readonly IAppState _appState;
        private readonly ILogger _logger;
        private ICardReaderService ReaderService { get; }

        public TaxCoreApi(ICardReaderService readerService, IAppState appState, ILogger logger)
        {
            _appState = appState ?? throw new ArgumentNullException(nameof(appState));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            ReaderService = readerService ?? throw new ArgumentNullException(nameof(readerService));
        }

        /// <summary>
        /// POSTs the audit proof request as JSON and returns true only on HTTP 200. HttpWebRequest
        /// throws WebException for error status codes, so those reach the catch and give false as
        /// well.
        /// </summary>
        public async Task<bool> AuditProof(AuditProofRequest request)
        {
            try
            {
                // The reader service is set on the app state before GetToken, and every tokened
                // call repeats this pair of steps.
                _appState.SetCardReaderService(ReaderService);
                var token = _appState.GetToken();

                var httpRequest = (HttpWebRequest)WebRequest.Create(_appState.Configuration.Endpoints.TaxCoreApi + EndpointUrls.ProofOfAudit);
                httpRequest.Method = "POST";
                httpRequest.Headers.Add("TaxCoreAuthenticationToken", token.Token);
                httpRequest.Headers.Add("Accept", "application/json");
                httpRequest.ContentType = "application/json";
                using (var streamWriter = new StreamWriter(httpRequest.GetRequestStream()))
                {
                    var json = JsonConvert.SerializeObject(request);
                    streamWriter.Write(json);
                }
                using var response = await httpRequest.GetResponseAsync();
                var httpResponse = (HttpWebResponse)response;
                return httpResponse.StatusCode == HttpStatusCode.OK;
            }
            catch (Exception e)
            {
                // Take(10) logs at most the first ten characters of the payload, and also copes
                // with a shorter payload.
                _logger.Write(Log.Error("TaxCoreApi-AuditProof", "Message: " + e.Message, $"ARP(10): {new string(request.AuditRequestPayload.Take(10).ToArray())}"));
                return false;
            }
        }

        public async Task<bool> CommandNotify(CommandsStatusResult request)
        {
            try
            {
                _appState.SetCardReaderService(ReaderService);
                var token = _appState.GetToken();

                // The command id becomes the last path segment, for example .../{CommandId}, and
                // the body carries only the JSON of the Success value, such as true or false.
                var httpRequest = (HttpWebRequest)WebRequest.Create(_appState.Configuration.Endpoints.TaxCoreApi + EndpointUrls.NotifyCommandProcessed + "/" + request.CommandId);
                httpRequest.Method = "PUT";
                httpRequest.Headers.Add("TaxCoreAuthenticationToken", token.Token);
                httpRequest.Headers.Add("Accept", "application/json");
                httpRequest.ContentType = "application/json";
                using (var streamWriter = new StreamWriter(httpRequest.GetRequestStream()))
                {
                    var json = JsonConvert.SerializeObject(request.Success);
                    streamWriter.Write(json);
                }
                using var response = await httpRequest.GetResponseAsync();
                var httpResponse = (HttpWebResponse)response;

                _logger.Write(Log.Info("TaxCoreApi-NotifyCommand", $"Status code: {httpResponse.StatusCode}", $"CommandId: {request.CommandId}"));
                return httpResponse.StatusCode == HttpStatusCode.OK;
            }
            catch (Exception e)
            {
                _logger.Write(Log.Error("TaxCoreApi-NotifyCommand", "Message: " + e.Message, $"CommandId: {request.CommandId}"));
                return false;
            }
        }

        /// <summary>
        /// Acknowledges each result in turn, one awaited CommandNotify at a time. The returned list
        /// holds only those that were not acknowledged. For example, with three results where only
        /// the second fails, the list holds just the second.
        /// </summary>
        public async Task<List<CommandsStatusResult>> Notify(List<CommandsStatusResult> results)
        {
            try
            {
                var resultsToSave = new List<CommandsStatusResult>();
                using (var handler = new HttpClientHandler())
                using (var client = new HttpClient(handler))
                {
                    // The handler and client are set up here, but each acknowledgement goes
                    // through CommandNotify, which builds its own HttpWebRequest.
                    new ApiUtil(_appState).GetClientAndHandler(handler, client, _appState.Configuration.Endpoints.TaxCoreApi);
                    foreach (var result in results)
                    {
                        var notified = await CommandNotify(result);
                        _logger.Write(Log.Debug("TaxCoreApi-Notify", $"CommandId : {result.CommandId}",$"Command notified: {notified}"));
                        if (!notified)
                            resultsToSave.Add(result);
                    }
                    return resultsToSave;
                }
            }
            catch (Exception e)
            {
                _logger.Write(Log.Error("TaxCoreApi-Notify", "Message: " + e.Message, "Stack trace: " + e.StackTrace));
                // CommandNotify catches its own errors, so this catch handles exceptions from the
                // loop itself. The original exception is logged, then rethrown as a new exception
                // that keeps only the message.
                throw new InvalidCastException(e.Message);
            }

        }

        /// <summary>
        /// Always reports true and contacts nothing.
        /// </summary>
        public bool AttentionService()
        {
            return true;
        }

        /// <summary>
        /// Synchronous GET to the status path of the Vsdc endpoint, identified by a PAC header
        /// rather than a token. Returns the response body, or an empty string on a non-200 status
        /// or any error.
        /// </summary>
        public string VpfrStatus()
        {
            try
            {
                _appState.SetCardReaderService(ReaderService);
                var httpRequest = (HttpWebRequest)WebRequest.Create(_appState.Configuration.Endpoints.Vsdc + "api/v3/status");
                httpRequest.Method = "GET";
                httpRequest.ContentType = "application/json";
                httpRequest.Headers.Add("Accept", "application/json");
                httpRequest.Headers.Add("Content-Type", "application/json");
                httpRequest.Headers.Add("PAC", "YOUR_PAC");
                var response = httpRequest.GetResponse();
                var httpResponse = (HttpWebResponse)response;

                if (httpResponse.StatusCode != HttpStatusCode.OK)
                    return string.Empty;

                using (var reader = new StreamReader(httpResponse.GetResponseStream() ?? throw new InvalidOperationException()))
                {
                    // .Result blocks the calling thread until the whole body has been read.
                    var result = reader.ReadToEndAsync().Result;
                    return result;
                }
            }
            catch (Exception e)
            {
                _logger.Write(Log.Error("TaxCoreApi-EncryptionCertificate", "Message: " + e.Message,""));
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns the raw configuration JSON from the API, or null on a non-200 status or any
        /// exception; the body is also written to the debug log.
        /// </summary>
        public async Task<string> Configuration()
        {
            _logger.Write(Log.Info("TaxCoreApi-Configuration", "Called", ""));
            try
            {
                _appState.SetCardReaderService(ReaderService);
                var token = _appState.GetToken();


                var httpRequest = (HttpWebRequest)WebRequest.Create(_appState.Configuration.Endpoints.TaxCoreApi + EndpointUrls.Configuration);
                httpRequest.Method = "GET";
                httpRequest.Headers.Add("TaxCoreAuthenticationToken", token.Token);
                httpRequest.Headers.Add("Accept", "application/json");
                httpRequest.ContentType = "application/json";
                var response = await httpRequest.GetResponseAsync();
                var httpResponse = (HttpWebResponse)response;

                if (httpResponse.StatusCode != HttpStatusCode.OK)
                    return null;

                using (var reader = new StreamReader(httpResponse.GetResponseStream() ?? throw new InvalidOperationException()))
                {
                    var result = reader.ReadToEndAsync().Result;
                    _logger.Write(Log.Debug("TaxCoreApi-Configuration", "Result", result ?? ""));
                    return result;
                }
            }
            catch (Exception e)
            {
                _logger.Write(Log.Error("TaxCoreApi-Configuration", "Message: " + e.Message, ""));
                return null;
            }
        }

        /// <summary>
        /// Same pattern as Configuration, with the tax rates endpoint: the raw JSON is returned, or
        /// null on failure.
        /// </summary>
        public async Task<string> TaxRates()
        {
            _logger.Write(Log.Info("TaxCoreApi-TaxRates", "Called", ""));
            try
            {
                _appState.SetCardReaderService(ReaderService);
                var token = _appState.GetToken();
                var httpRequest = (HttpWebRequest)WebRequest.Create(_appState.Configuration.Endpoints.TaxCoreApi + EndpointUrls.TaxRates);
                httpRequest.Method = "GET";
                httpRequest.Headers.Add("TaxCoreAuthenticationToken", token.Token);
                httpRequest.Headers.Add("Accept", "application/json");
                httpRequest.ContentType = "application/json";
                var response = await httpRequest.GetResponseAsync();
                var httpResponse = (HttpWebResponse)response;

                if (httpResponse.StatusCode != HttpStatusCode.OK)
                    return null;

                using (var reader = new StreamReader(httpResponse.GetResponseStream() ?? throw new InvalidOperationException()))
                {
                    var result = reader.ReadToEndAsync().Result;
                    _logger.Write(Log.Debug("TaxCoreApi-TaxRates", "Result", result ?? ""));
                    return result;
                }
            }
            catch (Exception e)
            {
                _logger.Write(Log.Error("TaxCoreApi-TaxRates", "Message: " + e.Message, ""));
                return null;
            }
        }

        /// <summary>
        /// This GET sends no token and sets no card reader, so it does not depend on the card. It
        /// returns an empty string on failure.
        /// </summary>
        public async Task<string> EncryptionCertificate()
        {
            try
            {
                var httpRequest = (HttpWebRequest)WebRequest.Create(_appState.Configuration.Endpoints.TaxCoreApi + EndpointUrls.EncryptionCertificate);
                httpRequest.Method = "GET";
                using var response = await httpRequest.GetResponseAsync();
                var httpResponse = (HttpWebResponse)response;

                if (httpResponse.StatusCode != HttpStatusCode.OK)
                    return string.Empty;

                using (var streamReader = new StreamReader(httpResponse.GetResponseStream() ?? throw new InvalidOperationException()))
                {
                    var result = await streamReader.ReadToEndAsync();
                    return result;
                }
            }
            catch (Exception e)
            {
                _logger.Write(Log.Error("TaxCoreApi-EncryptionCertificate", "Message: " + e.Message,""));
                return string.Empty;
            }
        }

        /// <summary>
        /// Deserializes the body into a list of commands. An empty JSON array gives an empty list,
        /// while any failure gives null, so callers can tell "none pending" from "could not ask".
        /// </summary>
        public async Task<List<Command>> GetPendingCommands()
        {
            try
            {
                _appState.SetCardReaderService(ReaderService);
                var token = _appState.GetToken();
                var httpRequest = (HttpWebRequest)WebRequest.Create(_appState.Configuration.Endpoints.TaxCoreApi + EndpointUrls.GetPendingCommands);
                httpRequest.Method = "GET";
                httpRequest.Headers.Add("TaxCoreAuthenticationToken", token.Token);
                httpRequest.Headers.Add("Accept", "application/json");
                httpRequest.ContentType = "application/json";
                var response = await httpRequest.GetResponseAsync();
                var httpResponse = (HttpWebResponse)response;

                if (httpResponse.StatusCode != HttpStatusCode.OK)
                    return null;

                using (var streamReader = new StreamReader(httpResponse.GetResponseStream() ?? throw new InvalidOperationException()))
                {
                    var result = await streamReader.ReadToEndAsync();
                    return Newtonsoft.Json.JsonConvert.DeserializeObject<List<Command>>(result);
                }
            }
            catch (Exception e)
            {
                _logger.Write(Log.Error("TaxCoreApi-GetPendingCommands", "Message: " + e.Message, ""));
                return null;
            }
        }

        /// <summary>
        /// Sends one 48-byte client request over UDP port 123 and reads the server's transmit
        /// timestamp. That timestamp is converted from seconds since 1900 to a local time in the
        /// Central Europe zone. Any failure returns null, including DNS lookup, a receive timeout
        /// of more than 3 seconds, or the time zone lookup.
        /// </summary>
        public DateTime? GetNetworkTime()
        {
            // NTP message size - 48 bytes (RFC 2030)
            try
            {
                var ntpData = new byte[48];

                //Setting the Leap Indicator, Version Number and Mode values
                ntpData[0] = 0x1B; //LI = 0 (no warning), VN = 3 (IPv4 only), Mode = 3 (Client Mode)

                // Get the IP addresses of the host
                var addresses = Dns.GetHostEntry("0.pool.ntp.org").AddressList;
                // Only the first address the DNS lookup returns is tried.
                var ipEndPoint = new IPEndPoint(addresses[0], 123);

                //Connect to the NTP server
                using var socket = new System.Net.Sockets.Socket(System.Net.Sockets.AddressFamily.InterNetwork, System.Net.Sockets.SocketType.Dgram, System.Net.Sockets.ProtocolType.Udp);
                // Without this, Receive could block forever if no reply comes; with it, a timeout
                // throws and the method returns null.
                socket.ReceiveTimeout = 3000;

                socket.Connect(ipEndPoint);

                //Send the data to the NTP server and close the socket
                socket.Send(ntpData);
                // The reply overwrites the request buffer, and a reply also fills exactly 48
                // bytes.
                socket.Receive(ntpData);
                socket.Close();

                //Storing the Second and Fraction field values
                ulong intPart = (ulong)ntpData[40] << 24 | (ulong)ntpData[41] << 16 | (ulong)ntpData[42] << 8 | ntpData[43];
                ulong fraction = (ulong)ntpData[44] << 24 | (ulong)ntpData[45] << 16 | (ulong)ntpData[46] << 8 | ntpData[47];

                //Converting Number of seconds + Number of milliseconds from 1900 jan 1 midnight 
                ulong milliseconds = (intPart * 1000) + (fraction * 1000L / 0x100000000L);

                //***UTC time***
                var dateTime = new DateTime(1900, 1, 1).AddMilliseconds((long)milliseconds);
                // The Windows time zone id "Central Europe Standard Time" includes daylight
                // saving, so the converted time follows summer and winter offsets.
                var serbianTimeZone = TimeZoneInfo.FindSystemTimeZoneById("Central Europe Standard Time");

                //***Serbian Time***
                var serbianConvertedTime = TimeZoneInfo.ConvertTimeFromUtc(dateTime, serbianTimeZone);
   
                _logger.Write(Log.Info("NTP Server Sync", $"Server time: {serbianConvertedTime:G}",""));

                return serbianConvertedTime;

            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// POSTs the audit package as JSON, reads the body and deserializes it into an
        /// AuditResponse, then returns its mapped AuditResponseModel. Any failure, including an
        /// HTTP error status, returns null.
        /// </summary>
        public async Task<AuditResponseModel> Audit(AuditPackage package)
        {
            // Declared outside the try so the catch can log whatever raw body had been read before
            // the failure.
            var result = string.Empty;
            try
            {
                _appState.SetCardReaderService(ReaderService);
                var token = _appState.GetToken();

                var httpRequest = (HttpWebRequest)WebRequest.Create(_appState.Configuration.Endpoints.TaxCoreApi + EndpointUrls.SubmitPackage);

                httpRequest.Method = "POST";
                httpRequest.Headers.Add("TaxCoreAuthenticationToken", token.Token);
                httpRequest.Headers.Add("Accept", "application/json");
                httpRequest.ContentType = "application/json";
                _logger.Write(Log.Info("TaxCoreAi-SendPackage", "Serialize package", ""));
                using (var streamWriter = new StreamWriter(httpRequest.GetRequestStream()))
                {
                    var json = JsonConvert.SerializeObject(package);
                    streamWriter.Write(json);
                }
                _logger.Write(Log.Info("TaxCoreApi-SendPackage", "Send package", ""));
                var response = await httpRequest.GetResponseAsync();
                using (var streamReader = new StreamReader(response.GetResponseStream() ?? throw new InvalidOperationException()))
                {
                    _logger.Write(Log.Info("TaxCoreApi-SendPackage", "Deserialize response", ""));
                    result = await streamReader.ReadToEndAsync();
                    _logger.Write(Log.Debug("TaxCoreApi-SendPackage", "Result", "Output: " + result));
                    var auditResponse = JsonConvert.DeserializeObject<AuditResponse>(result);
                    _logger.Write(Log.Debug("TaxCoreApi-SendPackage", "Status", "Audit package status: " + auditResponse.Map().AuditDataStatus.ToString()));
                    return auditResponse.Map();
                }
            }
            catch (Exception e)
            {
                // Besides the exception details, the log records the first ten characters of the
                // package key and any raw response body already read.
                _logger.Write(Log.Error("TaxCoreApi-SendAuditPackage", $"Message: {e.Message}, Type: {e.GetType()}", "ARP(10): " + package.Key.Substring(0, 10) + ", Result:" + result));
                _logger.Write(Log.Error("TaxCoreApi-SendPackage", "Stack trace: " + e.StackTrace, ""));
                return null;
            }
        }

    }

}
