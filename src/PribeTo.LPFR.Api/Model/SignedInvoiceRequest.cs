/*
 * Flat data holder for a signed invoice summary: counter, taxpayer and buyer TINs, integer type
 * codes, total amount, and per-category TaxItem entries with a separate count.
 */
using System.Collections.Generic;
using PribeTo.LPFR.FiscalDomain.Invoice;

namespace PribeTo.LPFR.Api.Model
{
    public sealed class SignedInvoiceRequest
    {
        public ulong DateTimeCounter { get; set ; }
        public string TaxPayerTin { get; set; }
        public string BuyerTin { get; set; }
        public int InvoiceType { get; set; }
        public int TransactionType { get; set; }
        public decimal InvoiceAmount { get; set; }
        public int TaxCategoriesCount { get; set; }
        public List<TaxItem> TaxCategories { get; set; }
    }
}
