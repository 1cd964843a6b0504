/*
 * Set of tax categories identified by groupId and valid from a given time.
 */
using System;
using System.Collections.Generic;

namespace PribeTo.LPFR.FiscalDomain.Invoice
{
    public class TaxRates
    {
        public DateTime validFrom { get; set; }
        public int groupId { get; set; }
        public List<TaxCategory> taxCategories { get; set; }
    }
}
