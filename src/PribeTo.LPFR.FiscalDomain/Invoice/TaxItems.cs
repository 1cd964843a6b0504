/*
 * Tax amount for one category in the JSON result; same fields as TaxItem except OrderId.
 */
using Newtonsoft.Json;


namespace PribeTo.LPFR.FiscalDomain.Invoice
{
    public class TaxItems
    {
        [JsonProperty("categoryType")]
        public int categoryType { get; set; }
        
        [JsonProperty("label")]
        public string label { get; set; }
        
        [JsonProperty("amount")]
        public decimal amount { get; set; }
        
        /// <summary>
        /// rate is decimal here but double in TaxRate, so moving a value between them needs a
        /// conversion.
        /// </summary>
        [JsonProperty("rate")]
        public decimal rate { get; set; }
        
        [JsonProperty("categoryName")]
        public string categoryName { get; set; }
    }
}
