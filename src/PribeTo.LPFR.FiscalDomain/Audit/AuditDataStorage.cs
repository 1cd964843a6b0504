/*
 * LiteDB document tracking one audit submission, with its invoice data, package, proof request,
 * status, timestamps and any error.
 */
using System;
using LiteDB;


namespace PribeTo.LPFR.FiscalDomain.Audit
{
    public class AuditDataStorage
    {
        /// <summary>
        /// Marks Id as the LiteDB document key.
        /// </summary>
        [BsonId]
        public ObjectId Id { get; set; }
        public string RequestId { get; set; }
        public AuditData AuditData { get; set; }
        public AuditPackage AuditPackage { get; set; }
        public AuditProofRequest AuditProofRequest { get; set; }
        public PackageStatus PackageStatus { get; set; }
        public DateTime Created { get; set; }
        public DateTime StatusChanged { get; set; }
        public AuditDataStatusErrorCode Error { get; set; }
    }
}
