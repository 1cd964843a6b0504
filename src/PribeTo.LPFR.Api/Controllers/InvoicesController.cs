/*
 * Exposes the invoice endpoints. POST signs a new invoice, and GET returns a stored result by
 * request id. The POST path passes through state gates (agent flag, PIN, certificate expiry
 * checked against the SDC clock), then text normalization, validation against the tax connection,
 * mapping and fiscalisation. The recurring audit task is stopped for the fiscalisation and
 * restarted on every exit after the stop. A missing PIN is recorded in the shared State.Errors
 * list, which the status endpoint reports.
 */
using System;
using System.Linq;
using System.Text.Json;
using Microsoft.AspNetCore.Mvc;
using PribeTo.LPFR.Api.BackgroundTasks;
using PribeTo.LPFR.Api.Contracts;
using PribeTo.LPFR.Api.Exceptions.Validators;
using PribeTo.LPFR.Api.Model;
using PribeTo.LPFR.Api.Poreska;
using PribeTo.LPFR.FiscalDomain.Invoice;
using PribeTo.SmartCardReader.Interfaces;
using JsonConvert = Newtonsoft.Json.JsonConvert;

namespace PribeTo.LPFR.Api.Controllers
{
    [ApiController]
    public class InvoicesController : ControllerBase
    {
        private IAppState State { get; }

        private readonly IAudit _audit;
        private readonly ISmartCardHelper _helper;
        private readonly ILogger _logger;
        private readonly ICardReaderService _cardReaderService;
        private readonly AuditService _auditService;
        private readonly IPoreskaConnection _poreskaConnection;
        private readonly IAuditStorage _auditStorage;

        /// <summary>
        /// Every dependency is required, and a null one throws ArgumentNullException at
        /// construction, before any request is handled.
        /// </summary>
        public InvoicesController(IAppState state,
            IPoreskaConnection poreskaConnection,
            ICardReaderService cardReaderService,
            AuditService auditService,
            IAuditStorage auditStorage,
            IAudit audit,
            ISmartCardHelper helper,
            ILogger logger)
        {
            State = state ?? throw new ArgumentNullException(nameof(state));
            _poreskaConnection = poreskaConnection ?? throw new ArgumentNullException(nameof(poreskaConnection));
            _cardReaderService = cardReaderService ?? throw new ArgumentNullException(nameof(cardReaderService));
            _auditService = auditService ?? throw new ArgumentNullException(nameof(auditService));
            _auditStorage = auditStorage ?? throw new ArgumentNullException(nameof(auditStorage));
            _audit = audit ?? throw new ArgumentNullException(nameof(audit));
            _helper = helper ?? throw new ArgumentNullException(nameof(helper));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// Serves GET api/v3/Invoices/{requestId} by delegating to GetInvoice, which answers 400
        /// rather than 404 when nothing matches.
        /// </summary>
        [HttpGet("api/v3/[controller]/{requestId}")]
        public IActionResult Invoice(string requestId)
        {
            return GetInvoice(requestId);
        }

        [HttpPost("api/v3/[controller]")]
        public IActionResult Invoice([FromBody] object request)
        {
            // The gates run in order and each returns 400 early: agent flag, then PIN, then
            // certificate. None of them touches the audit task.
            if (!State.AgentVerifikovao)
                return BadRequest("Agent nije verifikovan");

            if (!State.PinVerified)
            {
                // The check matches by substring, so "1500" is not added again while any entry in
                // State.Errors contains it.
                if (!State.Errors.Any(x => x.Contains("1500")))
                {
                    State.Errors.Add("1500");
                }

                return BadRequest("1500");
            }

            // With no certificate loaded, State is handed the card reader service before the
            // expiry check below dereferences CertificateDetails.
            if (State.CertificateDetails == null)
            {
                State.SetCardReaderService(_cardReaderService);
            }

            // Expiry is judged against SdcDateTime rather than the machine clock. A certificate
            // expiring exactly at that instant already counts as expired.
            if (State.CertificateDetails.ExpiryDate <= State.SdcDateTime)
            {
                return BadRequest("Istekao sertifikat na kartici");
            }

            // Tracks whether StopRecurringTask has run, so the catch block restarts the audit only
            // when it was actually stopped. A failure during parsing, validation or mapping leaves
            // the audit task untouched.
            var auditStopped = false;
            try
            {
                string jsonString = Convert.ToString(request);
                // The bound body object is turned back into text and deserialized with Newtonsoft.
                // JSON nulls leave property defaults in place, and unknown members are ignored
                // instead of throwing.
                SdcRequest sdcRequest = JsonConvert.DeserializeObject<SdcRequest>(jsonString,
                    new Newtonsoft.Json.JsonSerializerSettings()
                    {
                        NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore,
                        MissingMemberHandling = Newtonsoft.Json.MissingMemberHandling.Ignore,
                    });
                _logger.Write(Log.Info($"InvoiceController", $"Request received", JsonConvert.SerializeObject(sdcRequest)));
                // Normalization must come before validation so that case variants such as "CASH"
                // reach the validator as "Cash".
                ValidirajIspravanUnosTeksta(sdcRequest);
                var esirValidator = new EsirValidator(sdcRequest, _poreskaConnection, State);

                // Validate returns null when the request passes. Any non-null result is sent back
                // unchanged as the 400 body, before the audit task is stopped.
                var errors = esirValidator.Validate(true);

                if (errors != null)
                {
                    _logger.Write(Log.Info($"InvoicesController", $"Validation failed", JsonConvert.SerializeObject(errors)));
                    return BadRequest(errors);
                }

                var invoiceRequest = SdcRequestMapper.Map(sdcRequest);
                // These log calls pass their text as the class/method column, which leaves the
                // message and params columns empty.
                _logger.Write(Log.Info($"$$$$Stopping audit process.", "", ""));
                // From here until the response, the recurring audit task is held stopped so it
                // does not run while the invoice is fiscalised. Both return paths and the catch
                // block restart it.
                _auditService.StopRecurringTask();
                auditStopped = true;
                _logger.Write(Log.Info($"Fiscalise executing...", "", ""));
                var fiscalise = new Poreska.Fiscalise(State, _cardReaderService, _audit, _auditStorage, _helper,
                    _logger);

                // A RequestId header overrides any request id set by the mapper, and only its
                // first value is used.
                if (Request?.Headers != null && Request.Headers.TryGetValue("RequestId", out var value))
                {
                    invoiceRequest.RequestId = value.First();
                }

                var response = fiscalise.FiscaliseInvoice(invoiceRequest);
                var result = Ok(response);

                // When a request id is present, it is echoed back as a RequestId response header,
                // so the same id can later be passed to the GET endpoint.
                if (!string.IsNullOrEmpty(invoiceRequest.RequestId))
                {
                    if (result is ObjectResult r)
                    {
                        HttpContext.Response.Headers.Add("RequestId", invoiceRequest.RequestId);
                        r.Value = response;
                        r.StatusCode = 200;
                    }

                    _logger.Write(Log.Info($"$$$$Starting audit process.", "", ""));
                    _auditService.StartRecurringTask();
                    return result;
                }
                _logger.Write(Log.Info($"$$$$Starting audit process.", "", ""));
                _auditService.StartRecurringTask();
                return result;
            }
            catch (Exception e)
            {
                _logger.Write(Log.Error($"InvoicesController", "Invoice generation failed.", e.Message));
                _logger.Write(Log.Error($"InvoicesController", "Stack trace.", e.StackTrace));
                if (auditStopped)
                    _auditService.StartRecurringTask();
                // An exception whose message contains "Pin not verified" is reported as the same
                // "1500" code the PIN gate returns. Any other message is returned verbatim.
                return BadRequest(e.Message.Contains("Pin not verified") ? "1500" : e.Message);
            }
        }

        #region ispravka unosa u request pre validacije i serijalizacije

        /// <summary>
        /// Normalizes the request's enum-like text fields in place. A value of "-1" skips the
        /// invoice and transaction type helpers, and an empty issue date or cashier is set to "-1".
        /// A null invoice, transaction or payment type throws on ToLower, and Invoice's catch
        /// returns that as a 400 carrying the exception message.
        /// </summary>
        public static void ValidirajIspravanUnosTeksta(SdcRequest request)
        {
            var tekstInvoiceType = request.invoiceType;
            if (tekstInvoiceType != "-1")
            {
                request.invoiceType = IspraviUnosInvoice(tekstInvoiceType);
            }

            var tekstTransactionType = request.transactionType;
            if (tekstTransactionType != "-1")
            {
                request.transactionType = IspraviUnosTransactionType(tekstTransactionType);
            }

            // A null or empty payment list is left as it is.
            if (request.Payment != null && request.Payment.Count > 0)
            {
                foreach (PaymentsString payment in request.Payment)
                {
                    payment.PaymentType = IspraviUnosPaymentType(payment.PaymentType);
                }
            }

            if (String.IsNullOrEmpty(request.dateAndTimeOfIssue))
            {
                request.dateAndTimeOfIssue = "-1";
            }

            if (String.IsNullOrEmpty(request.cashier))
            {
                request.cashier = "-1";
            }
        }

        /// <summary>
        /// Lower-cases the input, keeps the digits 0 to 6 as they are, maps known names to their
        /// canonical casing and turns anything else into an empty string. For example,
        /// "WIRETRANSFER" becomes "WireTransfer", "3" stays "3", and "7" or " cash" becomes empty.
        /// </summary>
        private static string IspraviUnosPaymentType(string paymentType)
        {
            string validan = "";

            var input = paymentType.ToLower();

            if (input == "0")
            {
                validan = input;
            }

            if (input == "1")
            {
                validan = input;
            }

            if (input == "2")
            {
                validan = input;
            }

            if (input == "3")
            {
                validan = input;
            }

            if (input == "4")
            {
                validan = input;
            }

            if (input == "5")
            {
                validan = input;
            }

            if (input == "6")
            {
                validan = input;
            }

            if (input != "0" && input != "1" &&
                input != "2" && input != "3" &&
                input != "4" && input != "5" && input != "6")
            {
                if (input == "other")
                {
                    validan = "Other";
                }

                if (input == "cash")
                {
                    validan = "Cash";
                }

                if (input == "card")
                {
                    validan = "Card";
                }

                if (input == "check")
                {
                    validan = "Check";
                }

                if (input == "wiretransfer")
                {
                    validan = "WireTransfer";
                }

                if (input == "voucher")
                {
                    validan = "Voucher";
                }

                if (input == "mobilemoney")
                {
                    validan = "MobileMoney";
                }
            }

            return validan;
        }

        /// <summary>
        /// Follows the same scheme as the payment helper, with digits 0 to 4: "PROFORMA" gives
        /// "Proforma", and "5" gives an empty string.
        /// </summary>
        private static string IspraviUnosInvoice(string tekst)
        {
            string validan = "";
            var input = tekst.ToLower();

            if (input == "0")
            {
                validan = input;
            }

            if (input == "1")
            {
                validan = input;
            }

            if (input == "2")
            {
                validan = input;
            }

            if (input == "3")
            {
                validan = input;
            }

            if (input == "4")
            {
                validan = input;
            }

            if (input != "0" && input != "1" &&
                input != "2" && input != "3" &&
                input != "4")
            {
                if (input == "normal")
                {
                    validan = "Normal";
                }

                if (input == "advance")
                {
                    validan = "Advance";
                }

                if (input == "proforma")
                {
                    validan = "Proforma";
                }

                if (input == "training")
                {
                    validan = "Training";
                }

                if (input == "copy")
                {
                    validan = "Copy";
                }
            }

            return validan;
        }

        /// <summary>
        /// Follows the same scheme with digits 0 and 1: "REFUND" gives "Refund", and "2" gives an
        /// empty string.
        /// </summary>
        private static string IspraviUnosTransactionType(string tekst)
        {
            string validan = "";
            var input = tekst.ToLower();

            if (input == "0")
            {
                validan = input;
            }

            if (input == "1")
            {
                validan = input;
            }

            if (input != "0" && input != "1")
            {
                if (input == "refund")
                {
                    validan = "Refund";
                }

                if (input == "sale")
                {
                    validan = "Sale";
                }
            }

            return validan;
        }

        #endregion

        /// <summary>
        /// A missing record and a record without AuditData get the same 400 message, so a caller
        /// cannot tell them apart.
        /// </summary>
        private IActionResult GetInvoice(string requestId)
        {
            var invoiceByRequestId = _auditStorage.GetByRequestId(requestId);
            if (invoiceByRequestId == null)
            {
                return BadRequest($"No invoice with RequestId : {requestId}");
            }

            if (invoiceByRequestId.AuditData != null)
            {
                var invoiceResponse = invoiceByRequestId.AuditData.Result;

                _logger.Write(Log.Info($"InvoiceController", $"ByRequestId : {requestId}", JsonConvert.SerializeObject(invoiceResponse)));

                // A null QR code is replaced by the four-letter string "null" rather than sent as
                // a JSON null.
                if (invoiceResponse.VerificationQRCode == null)
                    invoiceResponse.VerificationQRCode = "null";

                return Ok(invoiceResponse);
            }

            return BadRequest($"No invoice with RequestId : {requestId}");
        }
    }

}
