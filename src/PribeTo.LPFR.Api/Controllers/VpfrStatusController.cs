/*
 * Returns the status reported by the remote tax API, overlaid with values from this device: last
 * invoice number from audit storage, serial number, make, model, UID, secure element version,
 * languages and PIN flag. Fields not overwritten, such as the tax rates, keep the server's values.
 * Errors are logged with their stack trace and rethrown.
 */
using Microsoft.AspNetCore.Mvc;
using PribeTo.LPFR.Api.Contracts;
using PribeTo.LPFR.Api.Poreska;
using PribeTo.LPFR.FiscalDomain.Invoice;
using PribeTo.SmartCardReader.Interfaces;
using System;

namespace PribeTo.LPFR.Api.Controllers
{

    [Route("api/v3/[controller]")]
    [ApiController]
    public class VpfrStatusController : ControllerBase
    {
        private IAppState State { get; }
        private readonly ITaxCoreApi _api;
        private readonly ICardReaderService _service;
        private readonly IAuditStorage _auditStorage;
        private readonly ILogger _logger;

        public VpfrStatusController(IAppState state, ITaxCoreApi api, ICardReaderService service, IAuditStorage auditStorage, ILogger logger)
        {
            State = state ?? throw new ArgumentNullException(nameof(state));
            _api = api ?? throw new ArgumentNullException(nameof(api));
            _service = service ?? throw new ArgumentNullException(nameof(service));
            _auditStorage = auditStorage ?? throw new ArgumentNullException(nameof(auditStorage));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        [HttpGet]
        public TaxCoreStatus Status()
        {
            try
            {
                // The raw response text is logged before any local values are applied.
                var status = _api.VpfrStatus();
                var taxCoreStatus = Newtonsoft.Json.JsonConvert.DeserializeObject<TaxCoreStatus>(status);
                _logger.Write(Log.Debug($"StatusController", "TaxCoreStatus", status));

                // When the text deserializes to null, the action returns null without touching the
                // card reader or storage.
                if (taxCoreStatus == null)
                {
                    return null;
                }

                State.SetCardReaderService(_service);

                var seVersion = _service.GetSeVersionInfo();

                // Unlike the local status endpoint, the invoice number comes from audit storage
                // rather than from State.LastPrintedInvoice.
                taxCoreStatus.lastInvoiceNumber = _auditStorage.LastInvoiceNumber();

                // Mrc and the unique identifier are concatenated with no separator, as in
                // LpfrStatusController. CertificateDetails is read only after SetCardReaderService
                // has run.
                taxCoreStatus.deviceSerialNumber = State.SettingsJson.Mrc + State.CertificateDetails.UniqueIdentifier;
                taxCoreStatus.make = "PribeTo 2013 doo";
                taxCoreStatus.model = "PribeTo LPFR";
                taxCoreStatus.uid = State.CertificateDetails.UniqueIdentifier;
                taxCoreStatus.secureElementVersion = seVersion;
                taxCoreStatus.supportedLanguages = new System.Collections.Generic.List<string>() { "sr-Latn-RS" };
                taxCoreStatus.isPinRequired = !State.PinVerified;

                var statusJson = Newtonsoft.Json.JsonConvert.SerializeObject(taxCoreStatus);
                // The JSON string is serialized a second time, so it is logged as a quoted,
                // escaped string.
                _logger.Write(Log.Debug($"StatusController", "TaxCoreStatus",
                    Newtonsoft.Json.JsonConvert.SerializeObject(statusJson)));

                return taxCoreStatus;
            }
            catch (Exception ex)
            {
                _logger.Write(Log.Error($"StatusController", "=Exception=", ex.Message));
                _logger.Write(Log.Error($"StatusController", "=Stack trace=", ex.StackTrace));

                throw;
            }
        }
    }
}
