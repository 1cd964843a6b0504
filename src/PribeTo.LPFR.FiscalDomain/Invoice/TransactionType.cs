/*
 * Sale or refund, with the fixed values 0 and 1.
 */
namespace PribeTo.LPFR.FiscalDomain.Invoice
{
    public enum TransactionType
    {
        Sale = 0,
        Refund = 1
    }
}
