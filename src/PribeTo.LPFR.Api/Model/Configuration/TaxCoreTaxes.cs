/*
 * Pairs the currently applied TaxRates with the list of all known TaxRates sets.
 */
using PribeTo.LPFR.FiscalDomain.Invoice;
using System.Collections.Generic;

namespace PribeTo.LPFR.Api.Model.Configuration
{
    public class TaxCoreTaxes
    {
        public TaxRates CurrentTaxRates { get; set; }
        public List<TaxRates> AllTaxRates { get; set; }
    }
}
