/*
 * Holds the signed invoice result. Journal prints the seller fields in its header and uses
 * TotalAmount as the printed total instead of adding up the items. It sums TaxItems for the tax
 * total and parses SdcDateTime for the time line.
 */
using System.Collections.Generic;

namespace PribeTo.LPFR.FiscalDomain.Invoice
{
    public sealed class InvoiceResponse
    {
        public string RequestedBy { get; set; }
        /// <summary>
        /// Kept as text. Journal parses it with DateTime.TryParse and prints the default date
        /// 01.01.0001 when parsing fails.
        /// </summary>
        public string SdcDateTime { get; set; }
        public string InvoiceCounter { get; set; }
        public string InvoiceCounterExtension { get; set; }
        public string InvoiceNumber { get; set; }
        public List<TaxItem> TaxItems { get; set; }
        public string VerificationUrl { get; set; }
        public string VerificationQRCode { get; set; }
        public string Journal { get; set; }
        public string Messages { get; set; }
        public string SignedBy { get; set; }
        public string EncryptedInternalData { get; set; }
        public string Signature { get; set; }
        public int TotalCounter { get; set; }
        public int TransactionTypeCounter { get; set; }
        public decimal TotalAmount { get; set; }
        public int TaxGroupRevision { get; set; }
        public string BusinessName { get; set; }
        public string TIN { get; set; }
        public string LocationName { get; set; }
        public string Address { get; set; }
        public string District { get; set; }
        public string Mrc { get; set; }
    }
}
