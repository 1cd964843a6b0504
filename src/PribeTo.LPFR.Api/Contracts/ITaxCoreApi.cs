/*
 * TaxCore calls, some of them asynchronous; the callers in these files block on Result.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PribeTo.LPFR.FiscalDomain.Audit;

namespace PribeTo.LPFR.Api.Contracts
{
    public interface ITaxCoreApi
    {
        Task<bool> AuditProof(AuditProofRequest request);
        Task<bool> CommandNotify(CommandsStatusResult request);
        Task<List<CommandsStatusResult>> Notify(List<CommandsStatusResult> results);
        /// <summary>
        /// AttentionController maps true to 200 and false to 503.
        /// </summary>
        bool AttentionService();
        string VpfrStatus();
        Task<string> Configuration();
        /// <summary>
        /// Returns JSON, and TaxUpdateService treats a null reply as "no update".
        /// </summary>
        Task<string> TaxRates();
        Task<string> EncryptionCertificate();
        Task<List<Command>> GetPendingCommands();
        DateTime? GetNetworkTime();
        Task<AuditResponseModel> Audit(AuditPackage package);
    }
}
