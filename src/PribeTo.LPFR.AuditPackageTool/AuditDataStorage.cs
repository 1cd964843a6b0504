/*
 * Holds one audit package as a LiteDB document: its request data, the package itself, the proof
 * request, and a status with timestamps and an error code. Program finds these records by invoice
 * number and sets their status to ManuallyDeleted.
 */
using System;
using LiteDB;
using PribeTo.LPFR.FiscalDomain.Audit;

namespace PribeTo.LPFR.AuditPackageTool
{
    public class AuditDataStorage
    {
        /// <summary>
        /// Document key; the collection in Program is opened with BsonAutoId.ObjectId, so new
        /// records get a generated ObjectId.
        /// </summary>
        [BsonId]
        public ObjectId Id { get; set; }
        public string RequestId { get; set; }

        public AuditData AuditData { get; set; }
        public AuditPackage AuditPackage { get; set; }
        public AuditProofRequest AuditProofRequest { get; set; }

        /// <summary>
        /// New records start as Created unless the status is set otherwise.
        /// </summary>
        public PackageStatus PackageStatus { get; set; } = PackageStatus.Created;
        public DateTime Created { get; set; }
        public DateTime StatusChanged { get; set; }

        public AuditDataStatusErrorCode Error { get; set; }
    }

    public enum PackageStatus
    {
        Created,
        Sent,
        Error,
        Approved,
        Sending,
        ManuallyDeleted
    }
}
