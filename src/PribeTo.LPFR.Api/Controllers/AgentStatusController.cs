/*
 * Two read-only endpoints. /AgentStatus combines the settings, the card's certificate, the card's
 * amount totals, the SDC clock, the audit storage, and free disk space into one status object.
 * /GetEnvParameters returns the configuration held in the application state.
 */
using System;
using System.Globalization;
using System.IO;
using Microsoft.AspNetCore.Mvc;
using PribeTo.LPFR.Api.Contracts;
using PribeTo.LPFR.Api.Model.Configuration;
using PribeTo.LPFR.Api.Utils;
using PribeTo.LPFR.FiscalDomain;
using PribeTo.SmartCardReader.Interfaces;

namespace PribeTo.LPFR.Api.Controllers
{
    [ApiController]
    public class AgentStatusController : ControllerBase
    {
        private IAppState State { get; }
        private readonly ITaxCoreApi _api;
        private readonly ICardReaderService _service;
        private readonly IAuditStorage _auditStorage;

        public AgentStatusController(IAppState state, ITaxCoreApi api, ICardReaderService service, IAuditStorage auditStorage)
        {
            State = state ?? throw new ArgumentNullException(nameof(state));
            _api = api ?? throw new ArgumentNullException(nameof(api));
            _service = service ?? throw new ArgumentNullException(nameof(service));
            _auditStorage = auditStorage ?? throw new ArgumentNullException(nameof(auditStorage));
        }

        [HttpGet("/AgentStatus")]
        public AgentStatus Status()
        {
            // The injected reader is handed to the state before the certificate details are read.
            State.SetCardReaderService(_service);
            // The certificate details must already be set, because every certificate field below
            // is read from this object without a null check.
            var certDetails = State.CertificateDetails;
            // Also fills in sum and limit, which are scaled below.
            var ratio = ByteUtil.SumToLimitRatio(_service, out var sum, out var limit);

            // Sum and Limit are divided by 10000 and written with invariant culture, so a sum of
            // 1234500 shows as "123.45". Ratio keeps two decimals, so 0.456 shows as "0.46". The
            // serial number joins the Mrc setting and the card's unique identifier. The internet
            // flag blocks on the encryption-certificate call and is true when the reply is
            // non-empty. The unsent count is every package in audit storage. Free space is
            // measured on the drive of the storage root, resolved to a full path.
            return new AgentStatus
            {
                Verzija = State.SettingsJson.Version,
                DatumVremeTELREVAN = State.SdcDateTime,
                ProizvodjacSoftvera = "PribeTo 2013 doo",
                SerijskiBroj = State.SettingsJson.Mrc + certDetails.UniqueIdentifier,
                JedinstveniId = certDetails.UniqueIdentifier,
                NazivPL = certDetails.Organization,
                NazivProdajnogMesta = certDetails.OrganizationUnit,
                Adresa = certDetails.StreetAddress,
                PIB = certDetails.Tin,
                PovezanNaInternet = !string.IsNullOrEmpty(_api.EncryptionCertificate().Result),
                UbacenaSmartKartica = State.SmartCardInserted,
                PoslednjiOdstampanRacun = State.LastPrintedInvoice,
                PoslednjeSlanjeRacuna = State.LastSentPackage.ToString("dd.MM.yyyy HH:mm:ss"),
                BrojNeposlatihRacuna = _auditStorage.GetAll().Count.ToString(),
                Sum = (sum / 10000m).ToString(CultureInfo.InvariantCulture),
                Limit = (limit / 10000m).ToString(CultureInfo.InvariantCulture),
                Ratio = ratio.ToString("0.00", CultureInfo.InvariantCulture),
                FreeSpace = new DriveInfo(Path.GetFullPath(State.SettingsJson.StorageRootFolder)).AvailableFreeSpace.ToString(),
                ExpireDate = certDetails.ExpiryDate
            };
        }
    }

    [ApiController]
    public class EnvParametersController : ControllerBase
    {
        private IAppState State { get; }

        public EnvParametersController(IAppState state)
        {
            State = state ?? throw new ArgumentNullException(nameof(state));
        }

        /// <summary>
        /// Returns the configuration unchanged.
        /// </summary>
        [HttpGet("/GetEnvParameters")]
        public TaxCoreCfg EnvParameters()
        {
            return State.Configuration;
        }
    }
}
