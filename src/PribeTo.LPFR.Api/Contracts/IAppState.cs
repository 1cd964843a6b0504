/*
 * Shared application state that the controllers and background tasks read and write: card and PIN
 * flags, the SDC clock, the token and certificate, the tax configuration and rates, settings, and
 * invoice bookkeeping.
 */
using System;
using System.Collections.Generic;
using PribeTo.LPFR.Api.Model.Configuration;
using PribeTo.LPFR.FiscalDomain.Audit;
using PribeTo.SmartCardReader.Interfaces;
using PribeTo.SmartCardReader.Models;

namespace PribeTo.LPFR.Api.Contracts
{
    public interface IAppState
    {
        /// <summary>
        /// AgentStatusController calls this before it reads CertificateDetails.
        /// </summary>
        void SetCardReaderService(ICardReaderService service);
        /// <summary>
        /// TimeZoneShift moves this value by the change in the machine's UTC offset.
        /// </summary>
        DateTime SdcDateTime { get; set; }
        string Pin { get; set; }
        bool PinVerified { get; set; }
        bool SmartCardInserted { get; set; }
        /// <summary>
        /// A POST to the InitializeSdc endpoint sets this, and its GET reports it.
        /// </summary>
        bool SdcInitialized { get; set; }
        string ExecutionPath { get; set; }
        AuthToken Token { get; set; }
        CertDetailsModel CertificateDetails { get; set; }
        List<string> Errors { get; set; }
        bool AuditRequired { get; set; }
        void SetConfiguration(TaxCoreCfg taxCfg);
        void SetTaxRates(TaxCoreTaxes taxRates);
        string LastInvoiceNumber { get; set; }
        DateTime LastSentPackage { get; set; }
        string LastPrintedInvoice { get; set; }
        bool AgentVerifikovao { get; set; }
        TaxCoreTaxes TaxRates { get; set; }
        TaxCoreCfg Configuration { get; set; }
        /// <summary>
        /// Supplies the backup folder, log time limit, version, Mrc and storage root used by the
        /// tasks and controllers.
        /// </summary>
        Settings SettingsJson { get; set; }
        AuthToken GetToken();
        CertDetailsModel GetCertDetails();
    }
}
