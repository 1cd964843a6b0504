/*
 * Invoice output options held as ints, serialized under their own names; both default to 0.
 */
using Newtonsoft.Json;


namespace PribeTo.LPFR.FiscalDomain.Invoice
{
    public class Options
    {
        [JsonProperty("omitTextualRepresentation")]
        public int omitTextualRepresentation { get; set; }
        
        [JsonProperty("omitQRCodeGen")]
        public int omitQRCodeGen { get; set; }
    }
}
