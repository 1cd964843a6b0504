/*
 * Builds the device status for GET api/v3/status and GET /GetStatus from local state: certificate
 * details, secure element version, settings, tax rates and the error codes collected by other
 * controllers. Any exception is logged with its stack trace and rethrown.
 */
using System;
using Microsoft.AspNetCore.Mvc;
using PribeTo.LPFR.Api.Contracts;
using PribeTo.LPFR.Api.Exceptions;
using PribeTo.LPFR.FiscalDomain.Invoice;
using PribeTo.SmartCardReader.Interfaces;

namespace PribeTo.LPFR.Api.Controllers
{
    [Route("api/v3/status")]
    [ApiController]
    public class LpfrStatusController : ControllerBase
    {
        private IAppState State { get; }
        private readonly ICardReaderService _service;
        private readonly ILogger _logger;

        public LpfrStatusController(IAppState state, ICardReaderService service, ILogger logger)
        {
            State = state ?? throw new ArgumentNullException(nameof(state));
            _service = service ?? throw new ArgumentNullException(nameof(service));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// The leading slash in "/GetStatus" ignores the controller route, so the same action also
        /// answers at that root path.
        /// </summary>
        [HttpGet]
        [HttpGet("/GetStatus")]
        public TaxCoreStatus Status()
        {
            try
            {
                // Runs on every request, before CertificateDetails is read both into certDetails
                // and for deviceSerialNumber below.
                State.SetCardReaderService(_service);
                var certDetails = State.CertificateDetails;
                var seVersion = _service.GetSeVersionInfo();

                // deviceSerialNumber is Mrc followed directly by the certificate's unique
                // identifier, with no separator. isPinRequired is the inverse of PinVerified, and
                // both hardware and software version come from SettingsJson.Version.
                var status = new TaxCoreStatus()
                {
                    lastInvoiceNumber = State.LastPrintedInvoice,
                    deviceSerialNumber = State.SettingsJson.Mrc + State.CertificateDetails.UniqueIdentifier,
                    make = "PribeTo 2013 doo",
                    model = "PribeTo LPFR",
                    gsc = State.Errors,
                    mssc = MsgCodes.GetAllPublicConstantValues<string>(),
                    uid = certDetails.UniqueIdentifier,
                    secureElementVersion = seVersion,
                    supportedLanguages = new System.Collections.Generic.List<string>() { "sr-Latn-RS" },
                    isPinRequired = !State.PinVerified,
                    auditRequired = State.AuditRequired,
                    hardwareVersion = State.SettingsJson.Version,
                    softwareVersion = State.SettingsJson.Version,
                    protocolVersion = "",
                    allTaxRates = State.TaxRates.AllTaxRates,
                    currentTaxRates = State.TaxRates.CurrentTaxRates,
                    sdcDateTime = State.SdcDateTime,
                    taxCoreApi = certDetails.ApiUrl
                };
                var statusJson = Newtonsoft.Json.JsonConvert.SerializeObject(status);
                // statusJson is already JSON, so serializing it again logs it as one quoted,
                // escaped string.
                _logger.Write(Log.Debug($"StatusController", "LpfrStatus",
                    Newtonsoft.Json.JsonConvert.SerializeObject(statusJson)));
                return status;
            }
            catch(Exception ex)
            {
                _logger.Write(Log.Error($"StatusController", "=Exception=", ex.Message));
                _logger.Write(Log.Error($"StatusController", "=Stack trace=", ex.StackTrace));

                // A bare throw rethrows the original exception with its stack trace intact.
                throw;
            }
        }
    }
}
