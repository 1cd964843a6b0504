/*
 * Typed counterpart of TaxItems, with PascalCase property names.
 */
using Newtonsoft.Json;


namespace PribeTo.LPFR.FiscalDomain.Invoice
{
    public sealed class TaxItem
    {
        public int CategoryType { get; set; }
        public string Label { get; set; }
        public decimal Amount { get; set; }
        public decimal Rate { get; set; }
        public string CategoryName { get; set; }
        /// <summary>
        /// JsonIgnore leaves OrderId out of JSON, so it is lost on a serialize and deserialize
        /// round trip.
        /// </summary>
        [JsonIgnore]
        public int OrderId { get; set; }
    }
}
