/*
 * Storage of audit packages, keyed by request id and invoice number, each with a status.
 */
using System.Collections.Generic;
using PribeTo.LPFR.Api.Poreska;
using PribeTo.LPFR.FiscalDomain.Audit;

namespace PribeTo.LPFR.Api.Contracts
{
    public interface IAuditStorage
    {
        /// <summary>
        /// AgentStatusController reports the count of this list as the number of unsent invoices.
        /// </summary>
        List<AuditDataStorage> GetAll();
        List<AuditDataStorage> GetPackagesForAudit();
        List<AuditDataStorage> GetByStatus(PackageStatus status);
        AuditDataStorage GetByRequestId(string id);
        string LastInvoiceNumber();
        void CreatePackage(AuditDataStorage toAdd);
        void SetStatus(string invoiceNumber, PackageStatus status);
        void ApplyChange(string invoiceNumber, AuditPackage ap);
        void ApplyChange(string invoiceNumber, AuditProofRequest ap);
        void DeletePackage(string invoiceNumber);
        bool PathSet();
        /// <summary>
        /// brojDana is a count of days passed through as it stands.
        /// </summary>
        ICollection<NotSentPackageDto> NotSentPackages(int brojDana);
    }
}
