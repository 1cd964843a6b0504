/*
 * One invoice line. Journal prints GTIN and Name clipped or padded to 36 characters, then the
 * first entry of Labels.
 */
namespace PribeTo.LPFR.FiscalDomain.Invoice
{
    public sealed class Items
    {
        public string GTIN { get; set; }
        public string Name { get; set; }
        public decimal Quantity { get; set; }
        public string Discount { get; set; }
        public string[] Labels { get; set; }
        public decimal UnitPrice { get; set; }
        public decimal TotalAmount { get; set; }
    }
}
