/*
 * Handles one invoice request from start to finish. It checks the card's sum limit and the SDC
 * clock against stored audit packages, computes tax items, builds a payload and has the smart card
 * sign it after a PIN check, then builds the verification data and the response. The request and
 * response are then saved as an audit package. It shares IAppState with other code: it clears
 * AuditRequired, sets it again when the sum ratio is above 75, loads certificate details from the
 * card if they are missing, and records LastPrintedInvoice. Any exception is logged and rethrown
 * unchanged.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using PribeTo.LPFR.Api.Contracts;
using PribeTo.LPFR.Api.Utils;
using PribeTo.LPFR.FiscalDomain.Audit;
using PribeTo.LPFR.FiscalDomain.Invoice;
using PribeTo.SmartCardReader.Interfaces;

namespace PribeTo.LPFR.Api.Poreska
{
    public class Fiscalise
    {
        private readonly IAudit _audit;
        private readonly ICardReaderService _cardReaderService;
        private IAppState State { get; }
        private IAuditStorage AuditStorage { get; }

        private readonly ISmartCardHelper _helper;
        private readonly ILogger _logger;

        #region ctor

        public Fiscalise(IAppState state, ICardReaderService cardReaderService, IAudit audit, IAuditStorage auditStorage, ISmartCardHelper helper, ILogger logger)
        {
            State = state;
            AuditStorage = auditStorage ?? throw new ArgumentNullException(nameof(auditStorage));
            _cardReaderService = cardReaderService ?? throw new ArgumentNullException(nameof(cardReaderService));
            _audit = audit ?? throw new ArgumentNullException(nameof(audit));
            _helper = helper ?? throw new ArgumentNullException(nameof(helper));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        #endregion

        #region FiskalizeInvoice
        /// <summary>
        /// Either returns a fully built response or throws; the shown code has no path that returns
        /// null. Each check below throws before the card is asked to sign, so a rejected request
        /// uses no signature.
        /// </summary>
        public InvoiceResponse FiscaliseInvoice(InvoiceRequestDto invoiceRequest)
        {
            #region Log Start
            try
            {
                _logger.Write(Log.Info("Fiscalise", "=================== Start =============================="));
                _logger.Write(Log.Info("Fiscalise", "Handling request", JsonConvert.SerializeObject(invoiceRequest)));
                #endregion

                #region setuj default vrednosti

                // Reset on every request, so a flag set by an earlier over-limit request is
                // cleared here. The limit check below sets it again while the ratio stays above
                // 75.
                State.AuditRequired = false;

                #endregion

                #region cita se trenutna suma za sve do sada obradjene fakture i poredi sa limitom za procenat

                // Runs only when CheckLimit is enabled. SumToLimitRatio reads the sum and the
                // limit from the card, and the message reads the ratio as a percentage: a sum of
                // 80 against a limit of 100 gives 80, which is above 75.00 and is rejected. The
                // suma and limit outputs are not used further here.
                if (State.SettingsJson.CheckLimit && ByteUtil.SumToLimitRatio(_cardReaderService, out var suma, out var limit) > 75.00m)
                {
                    // The flag stays true after the throw, so later sends see AuditRequired set
                    // even though this invoice is rejected.
                    State.AuditRequired = true;                                                             // za sva dalja slanja paketa
                    throw new ArgumentException("Sum of all invoices greater than 75% of the max limit."); // za ovu fakturu
                }

                #endregion

                #region SDC datum - Ako je poslednji audit paket kreiran nakon trenutnog vremena na SDCu, baca se greska.

                // Picks the newest Created time among packages still in Created status.
                // FirstOrDefault()?. yields null when there are none, and then the check is
                // skipped.
                var lastAudit = AuditStorage.GetByStatus(PackageStatus.Created)
                    .OrderByDescending(x => x.Created)
                    .FirstOrDefault()?.Created;

                // Rejects the request while any unsent package carries a time later than the
                // current SDC time, so new invoices cannot be stamped earlier than stored ones.
                if (lastAudit != null &&
                    lastAudit > State.SdcDateTime)
                {
                    throw new ArgumentException("Last invoice has greater DateTime created. Send all audit packages first or configure DateTime properly.");
                }

                #endregion

                #region Kalkulacija stavki

                if (State.TaxRates == null)
                {
                    throw new InvalidOperationException("No taxes.");
                }

                var apiUtil = new ApiUtil(State);
                // Tax items are computed from every known tax rate plus the request's items,
                // transaction type and referent document date. An empty result is treated as a
                // failure, not as a zero-item invoice.
                var items = apiUtil.CalculateTaxItems(State.TaxRates.AllTaxRates, invoiceRequest.Items, invoiceRequest.TransactionType, invoiceRequest.ReferentDocumentDt);
                if (items.Count == 0)
                {
                    throw new InvalidOperationException("Calculate tax items failed.");
                }

                _logger.Write(Log.Debug("Fiscalise", "Calculated items", JsonConvert.SerializeObject(items)));

                #endregion

                #region Datum

                // Certificate details are loaded from the card only when missing. If loading still
                // leaves them null, the check before the payload is built throws.
                if (State.CertificateDetails == null)
                {
                    State.SetCardReaderService(_cardReaderService);
                }
                var certificateDetails = State.CertificateDetails;
                var sdcDateTime = State.SdcDateTime;
                var sdcDateTimeUtc = sdcDateTime.ToUniversalTime();
                // The UTC DateTime cast to DateTimeOffset gets a zero offset, so this is
                // milliseconds since the Unix epoch in UTC, and it is stamped into the payload.
                var dateTimeUtcms = ((DateTimeOffset)sdcDateTimeUtc).ToUnixTimeMilliseconds();

                #endregion

                #region create payload, sign invoice, create urlData

                if (certificateDetails == null)
                {
                    throw new ArgumentException("Certificate data not loaded");
                }

                var payload = _helper.CreatePayload(invoiceRequest, dateTimeUtcms, items, certificateDetails.Tin);
                _logger.Write(Log.Debug("Fiscalise", "Payload", Convert.ToBase64String(payload)));

                // The PIN is verified right before each signing, and a failed check throws before
                // SignInvoice is called.
                ThrowIfNotValidPin(_cardReaderService);
                // Convert.ToInt16 throws if the stored PIN cannot be converted to a 16-bit
                // integer, and the catch block below logs that like any other failure.
                var signedInvoice = _cardReaderService.SignInvoice(payload, Convert.ToInt16(State.Pin));
                if (signedInvoice == null)
                {
                    throw new InvalidOperationException("Sign invoice failed. ");
                }

                _logger.Write(Log.Debug("Fiscalise", "Signed invoice Data", Convert.ToBase64String(signedInvoice)));

                // The counters are read from the signed bytes and feed both the verification URL
                // data and the response.
                var counters = new InvoiceCounters(signedInvoice);
                var urlData = _helper.BuildVerUrlData(certificateDetails, counters, invoiceRequest, sdcDateTimeUtc);
                _logger.Write(Log.Debug("Fiscalise", "UrlData", Convert.ToBase64String(urlData)));

                #endregion

                #region Response

                // The journal is built after the response because it reads from it. The audit
                // package is then created before SdcDateTime and the QR code are set on the
                // response.
                var response = _helper.BuildResponse(certificateDetails, State.TaxRates.CurrentTaxRates.groupId, urlData, items, counters, sdcDateTimeUtc);
                SetJournal(invoiceRequest, response);

                var ad = new AuditData
                {
                    Request = invoiceRequest,
                    Result = response
                };

                _audit.CreateAuditPackage(ad, invoiceRequest.RequestId);

                // Formats the SDC time as it was read, with its offset, in round-trip "o" format.
                // This differs from the UTC value used for signing and the URL.
                response.SdcDateTime = ((DateTimeOffset)sdcDateTime).ToString("o");
                _logger.Write(Log.Debug("Fiscalise", " Response created ", JsonConvert.SerializeObject(response)));
                SetQrCode(invoiceRequest, response);
                // ad.Result is the same response object, so this is the invoice number being
                // returned.
                State.LastPrintedInvoice = ad.Result.InvoiceNumber;
                _logger.Write(Log.Info("Fiscalise", "=================== End =============================="));

                #endregion

                return response;
            }
            #region Log Exceptions and End
            catch (Exception e)
            {
                _logger.Write(Log.Error("Fiscalise", "=Exception=", e.Message));
                _logger.Write(Log.Error("Fiscalise", "=Stack trace=", e.StackTrace));
                // A bare throw keeps the original exception and stack trace for the caller.
                throw;
            }
            #endregion

        }
        #endregion

        #region SetQrCode
        /// <summary>
        /// Decides the QR image from the omitQRCodeGen option. Null options, an empty map, a
        /// missing key or "0" produce a Base64 QR image of VerificationUrl. "1" or any other value
        /// leaves it null. With an empty map, both the first block and the missing-key block run
        /// and build the image twice, with the same result.
        /// </summary>
        private void SetQrCode(InvoiceRequestDto invoiceRequest, InvoiceResponse response)
        {
            response.VerificationQRCode = null;
            
            if (invoiceRequest.Options != null && invoiceRequest.Options.Count == 0)
            {
                response.VerificationQRCode = ByteUtil.ImageToBase64(ApiUtil.CreateQrCode(response.VerificationUrl));
            }
            if (invoiceRequest.Options == null)
            {
                response.VerificationQRCode = ByteUtil.ImageToBase64(ApiUtil.CreateQrCode(response.VerificationUrl));
            }

            if (invoiceRequest.Options != null)
            {
                if (!invoiceRequest.Options.ContainsKey("omitQRCodeGen"))
                {// nije definisan parametar, slaze se default ponasanje
                    response.VerificationQRCode = ByteUtil.ImageToBase64(ApiUtil.CreateQrCode(response.VerificationUrl));
                }
                if (invoiceRequest.Options.ContainsKey("omitQRCodeGen") && invoiceRequest.Options["omitQRCodeGen"] == "1")
                {//omt on true
                    response.VerificationQRCode = null;
                }
                if (invoiceRequest.Options.ContainsKey("omitQRCodeGen") && invoiceRequest.Options["omitQRCodeGen"] == "0")
                {//omit on false
                    response.VerificationQRCode = ByteUtil.ImageToBase64(ApiUtil.CreateQrCode(response.VerificationUrl));
                }
            }
        }
        #endregion

        #region SetJournal
        /// <summary>
        /// Same decision as SetQrCode, using omitTextualRepresentation. The journal text comes from
        /// VratiJournalString over the request and the already built response; "1" or any value
        /// other than "0" leaves Journal null.
        /// </summary>
        private void SetJournal(InvoiceRequestDto invoiceRequest, InvoiceResponse response)
        {
            response.Journal = null;

            if (invoiceRequest.Options != null && invoiceRequest.Options.Count == 0)
            {
                response.Journal = new FiscalDomain.ValueObjects.Journal().VratiJournalString(invoiceRequest, response);
            }
            if (invoiceRequest.Options == null)
            {
                response.Journal = new FiscalDomain.ValueObjects.Journal().VratiJournalString(invoiceRequest, response);
            }
            if (invoiceRequest.Options != null)
            {
                if (!invoiceRequest.Options.ContainsKey("omitTextualRepresentation"))
                {/// nije definisan parametar, slaze se default ponasanje
                    response.Journal = new FiscalDomain.ValueObjects.Journal().VratiJournalString(invoiceRequest, response);
                }
                if (invoiceRequest.Options.ContainsKey("omitTextualRepresentation") && invoiceRequest.Options["omitTextualRepresentation"] == "1")
                {//omt on true
                    response.Journal = null;
                }
                if (invoiceRequest.Options.ContainsKey("omitTextualRepresentation") && invoiceRequest.Options["omitTextualRepresentation"] == "0")
                {//omit on false
                    response.Journal = new FiscalDomain.ValueObjects.Journal().VratiJournalString(invoiceRequest, response);
                }
            }
        }
        #endregion

        #region Pin
        /// <summary>
        /// Calls VerifyPin once with the stored PIN and throws ArgumentException when SePinSuccess
        /// is false. FiscaliseInvoice then logs and rethrows it.
        /// </summary>
        private void ThrowIfNotValidPin(ICardReaderService cardReader)
        {
            // jedan pokusaj: svaki pogresan pin trosi pokusaje kartice
            var result = cardReader.VerifyPin(State.Pin);
            if (result.SePinSuccess)
            {
                return;
            }
            throw new ArgumentException("Pin not verified");
        }
        #endregion
    }
}
