/*
 * Declares the audit steps: building a package, starting an audit, building and proving its proof
 * request, submitting packages, running returned commands, ending an audit and fetching commands.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using PribeTo.LPFR.FiscalDomain.Audit;

namespace PribeTo.LPFR.Api.Contracts
{
    public interface IAudit
    {
        AuditPackage CreateAuditPackage(AuditData auditData, string invoiceRequestRequestId);
        string StartAudit();
        AuditProofRequest CreateProofRequest(string arp);
        bool AuditProof(AuditProofRequest request);
        Task<AuditResponseModel> Submit(AuditPackage package);
        void ExecuteCommands(AuditResponseModel response);
        /// <summary>
        /// Ends the audit for the given value and also returns the card's status word.
        /// </summary>
        bool EndAudit(string arp, out int sWord);
        Task<List<Command>> GetCommands();
    }
}
