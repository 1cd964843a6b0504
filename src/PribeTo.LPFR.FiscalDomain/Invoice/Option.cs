/*
 * Plain holder of two int properties with no behaviour.
 */
namespace PribeTo.LPFR.FiscalDomain.Invoice
{
    public sealed class Option
    {
        public int OmitTextualRepresentation { get; set; }
        public int OmitQRCodeGen { get; set; }
    }
}
