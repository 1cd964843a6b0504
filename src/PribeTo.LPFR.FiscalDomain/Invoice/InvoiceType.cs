/*
 * Invoice kinds with fixed integer values from 0 to 4.
 */
namespace PribeTo.LPFR.FiscalDomain.Invoice
{
    public enum InvoiceType
    {
        Normal = 0,
        Proforma = 1,
        Copy = 2,
        Training = 3,
        Advance = 4
    }
}
