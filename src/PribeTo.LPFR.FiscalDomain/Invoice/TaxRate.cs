/*
 * Pairs a tax label with its rate, held as a double.
 */
namespace PribeTo.LPFR.FiscalDomain.Invoice
{
    public class TaxRate
    {
        public double rate { get; set; }
        public string label { get; set; }
    }
}
