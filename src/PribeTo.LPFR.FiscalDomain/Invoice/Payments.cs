/*
 * An amount plus an int type that VratiTipPlacanja turns into a printed label.
 */
namespace PribeTo.LPFR.FiscalDomain.Invoice
{
    public sealed class Payments
    {
        public decimal Amount { get; set; }
        public int PaymentType { get; set; }
    }
}
