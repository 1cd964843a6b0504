/*
 * One invoice line, serialized to JSON under camelCase names that match its property names.
 */
using Newtonsoft.Json;


namespace PribeTo.LPFR.FiscalDomain.Invoice
{
    public class Item
    {
        [JsonProperty("gtin")]
        public string gtin { get; set; }
        
        [JsonProperty("name")]
        public string name { get; set; }
        
        [JsonProperty("quantity")]
        public decimal quantity { get; set; }
        
        /// <summary>
        /// Tax labels that apply to this line, as an array of strings.
        /// </summary>
        [JsonProperty("labels")]
        public string[] labels { get; set; }
        
        [JsonProperty("unitPrice")]
        public decimal unitPrice { get; set; }
        
        /// <summary>
        /// Stored as given; nothing here derives it from quantity times unitPrice.
        /// </summary>
        [JsonProperty("totalAmount")]
        public decimal totalAmount { get; set; }
        
        /// <summary>
        /// Discount is held as a string, unlike the decimal amounts above it.
        /// </summary>
        [JsonProperty("discount")]
        public string discount { get; set; }
    }
}
