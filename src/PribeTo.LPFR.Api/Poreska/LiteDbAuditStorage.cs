/*
 * Stores audit packages in a LiteDB file kept per certificate, all in the "auditPackages"
 * collection. Each method opens its own shared-mode connection, runs one query or write, and
 * disposes it at the end of the method, so no handle is held between calls. The file path is fixed
 * when the object is built and exists only if certificate details were known at that time; PathSet
 * reports this. Lookups by invoice number match either the request side or the result side of the
 * stored audit data, depending on the method.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LiteDB;
using PribeTo.LPFR.Api.Contracts;
using PribeTo.LPFR.Api.Utils;
using PribeTo.LPFR.FiscalDomain.Audit;

namespace PribeTo.LPFR.Api.Poreska
{
    public class LiteDbAuditStorage : IAuditStorage
    {
        private readonly string _dbPath;
        private readonly string _connectionString;

        /// <summary>
        /// The path is the storage root, then the certificate's UniqueIdentifier, then "/Audit.sp".
        /// When CertificateDetails is null, both fields stay null and PathSet returns false.
        /// </summary>
        public LiteDbAuditStorage(IAppState state)
        {
            if (state.CertificateDetails != null)
            {
                _dbPath = state.SettingsJson.StorageRootFolder + state.CertificateDetails.UniqueIdentifier + "/Audit.sp";
                // Connection=Shared opens the file per operation instead of keeping it open, which
                // fits the open-and-dispose pattern used by every method here.
                _connectionString = "Filename=" + _dbPath + "; Connection=Shared;";
            }
        }

        public List<AuditDataStorage>  GetAll()
        {
            using var db = new LiteDatabase(_connectionString);
            var col = db.GetCollection<AuditDataStorage>("auditPackages");

            return col.FindAll().ToList();
        }

        public List<AuditDataStorage> GetPackagesForAudit()
        {
            using var db = new LiteDatabase(_connectionString);
            var col = db.GetCollection<AuditDataStorage>("auditPackages");

            // A skip of 0 and a limit of Int32.MaxValue return every match. Both Created and Error
            // packages count as due for sending.
            var packages = col.Find(x => x.PackageStatus == PackageStatus.Created ||x.PackageStatus == PackageStatus.Error, 0, Int32.MaxValue).ToList();
            return packages;
        }

        public List<AuditDataStorage> GetByStatus(PackageStatus status)
        {
            using var db = new LiteDatabase(_connectionString);

            var col = db.GetCollection<AuditDataStorage>("auditPackages");

            var result = col
                .Find(x => x.PackageStatus == status, 0, Int32.MaxValue)
                .ToList();

            return result;
        }

        /// <summary>
        /// Returns the first package whose RequestId matches, or null when none does.
        /// </summary>
        public AuditDataStorage GetByRequestId(string id)
        {
            using var db = new LiteDatabase(_connectionString);

            var col = db.GetCollection<AuditDataStorage>("auditPackages");

            var affectedAudits = col
                .Find(x => x.RequestId == id, 0, Int32.MaxValue)
                .FirstOrDefault();

            return affectedAudits;
        }

        /// <summary>
        /// Sorts every record in memory by Created and returns the newest one's result invoice
        /// number, or an empty string when the collection is empty.
        /// </summary>
        public string LastInvoiceNumber()
        {
            using var db = new LiteDatabase(_connectionString);

            var col = db.GetCollection<AuditDataStorage>("auditPackages");

            var all = col
                .FindAll().OrderBy(x => x.Created).ToList();

            return all.Count == 0 ? string.Empty : all.Last().AuditData.Result.InvoiceNumber;
        }

        public void CreatePackage(AuditDataStorage toAdd)
        {
            using var db = new LiteDatabase(_connectionString);

            var col = db.GetCollection<AuditDataStorage>("auditPackages");

            col.Insert(toAdd);
        }

        /// <summary>
        /// Matches on the request's invoice number and updates only the first match. Nothing
        /// happens when no record matches.
        /// </summary>
        public void SetStatus(string invoiceNumber, PackageStatus status)
        {
            using var db = new LiteDatabase(_connectionString);

            var col = db.GetCollection<AuditDataStorage>("auditPackages");

            var affected = col
                .Find(x => x.AuditData.Request.InvoiceNumber == invoiceNumber, 0, Int32.MaxValue)
                .FirstOrDefault();

            if (affected != null)
            {
                affected.PackageStatus = status;
                col.Update(affected);
            }
        }

        /// <summary>
        /// Upsert keyed by the result's invoice number. When no record matches, it inserts a record
        /// holding only the package, and invoiceNumber itself is not stored.
        /// </summary>
        public void ApplyChange(string invoiceNumber, AuditPackage ap)
        {
            using var db = new LiteDatabase(_connectionString);

            var col = db.GetCollection<AuditDataStorage>("auditPackages");

            var affected = col
                .Find(x => x.AuditData.Result.InvoiceNumber == invoiceNumber, 0, Int32.MaxValue)
                .FirstOrDefault();
   
            if (affected!=null)
            { // vec postoji, azurira se
                affected.AuditPackage = ap;
                col.Update(affected);
            }
            else
                col.Insert(new AuditDataStorage()
                {
                    AuditPackage = ap
                });
        }

        
        /// <summary>
        /// Same upsert as the AuditPackage overload, but it matches on the request's invoice number
        /// and sets AuditProofRequest.
        /// </summary>
        public void ApplyChange(string invoiceNumber, AuditProofRequest ap)
        {
            using var db = new LiteDatabase(_connectionString);

            var col = db.GetCollection<AuditDataStorage>("auditPackages");

            var affected = col
                .Find(x => x.AuditData.Request.InvoiceNumber == invoiceNumber, 0, Int32.MaxValue)
                .FirstOrDefault();

            if (affected != null)
            { // vec postoji, azurira se
                affected.AuditProofRequest = ap;
                col.Update(affected);
            }
            else
                col.Insert(new AuditDataStorage()
                {
                    AuditProofRequest = ap
                });
        }

        public void DeletePackage(string invoiceNumber)
        {
            using var db = new LiteDatabase(_connectionString);

            var col = db.GetCollection<AuditDataStorage>("auditPackages");

            // Deletes every record whose result invoice number matches, not only the first.
            col.DeleteMany(x => x.AuditData.Result.InvoiceNumber == invoiceNumber);
        }

        public bool PathSet()
        {
            return !string.IsNullOrEmpty(_dbPath);
        }

        /// <summary>
        /// Returns all packages created at or before local now minus brojDana days, whatever their
        /// status. For example, brojDana 3 lists records older than three days.
        /// </summary>
        public ICollection<NotSentPackageDto> NotSentPackages(int brojDana)
        {
            using var db = new LiteDatabase(_connectionString);
            
            var col = db.GetCollection<AuditDataStorage>("auditPackages");

            var createdBefore = DateTime.Now.AddDays(-brojDana); // LiteDB drops the minus of -brojDana inside the query
            var data = col.Find(x => x.Created <= createdBefore, 0, Int32.MaxValue);

            return data.Select(ap => NotSentPackageDto.Create(ap.AuditData.Result.InvoiceNumber, ap.Created)).ToList();
        }
    }

    /// <summary>
    /// Instances are made only through Create, because the constructor is private.
    /// </summary>
    public class NotSentPackageDto
    {
        public string InvoiceNumber { get; set; }
        public DateTime Created { get; set; }

        private NotSentPackageDto(string invoiceNumber, DateTime created)
        {
            InvoiceNumber = invoiceNumber;
            Created = created;
        }

        public static NotSentPackageDto Create(string invoiceNumber, DateTime created)
        {
            return new NotSentPackageDto(invoiceNumber, created);
        }
    }
}
