/*
 * Outcome codes for a submitted audit package, each with an explicit number; AuditResponse.Map
 * casts the raw integer status straight to this enum, so those numbers must match the values
 * received.
 */
namespace PribeTo.LPFR.FiscalDomain.Audit
{
    public enum AuditDataStatus
    {
        /// <summary>
        /// Zero is also the default for an unset field of this type, so an unassigned status reads
        /// as InvalidAuditPackage.
        /// </summary>
        InvalidAuditPackage = 0,
        InvoiceCannotBeStored = 1,
        SignatureIsInvalid = 2,
        InvoiceDataEncryptedWrong = 3,
        InvoiceVerified = 4,
        ObsoleteTaxRateUsed = 5,
        CertificateAlreadyInvoked = 6,
        CertificateNotOfficiallyIssued = 8,
        MrcIsMissing = 23,
        MrcWrongFormat = 24,
        SdcTimeOutOfRange = 67,
        ReferenceTimeOutOfRange = 68,
        TaxRateLabelNotExists = 69,
        TaxOrderIdNotExists = 70,
        NoPaymentData = 71,
        WrongTIN = 72,
        InvoiceSdcDateAfterTaxCoreReceive = 73,
        ReferenceTimeAfterTaxCoreReceive = 74,
        InvoiceSdcDateBeforeTaxCoreReceive = 75,
        ReferenceTimeBeforeTaxCoreReceive = 76
    }
}
