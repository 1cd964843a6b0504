/*
 * Pairs an invoice request with the invoice response returned for it.
 */
using PribeTo.LPFR.FiscalDomain.Invoice;


namespace PribeTo.LPFR.FiscalDomain.Audit
{
    public sealed class AuditData
    {
        public InvoiceRequestDto Request { get; set; }
        public InvoiceResponse Result { get; set; }
    }
}
