/*
 * Plain holder of three string properties with no behaviour.
 */
namespace PribeTo.LPFR.FiscalDomain.Invoice
{
    public class JIB
    {
        public string Broj { get; set; }
        public string Opis { get; set; }
        public string Napomena { get; set; }
    }
}
