/*
 * Named tax category with its type, order id and the rates it applies.
 */
using System.Collections.Generic;

namespace PribeTo.LPFR.FiscalDomain.Invoice
{
    public class TaxCategory
    {
        public string name { get; set; }
        public int categoryType { get; set; }
        public List<TaxRate> taxRates { get; set; }
        public int orderId { get; set; }
    }
}
