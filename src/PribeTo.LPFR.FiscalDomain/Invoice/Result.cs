/*
 * Invoice result as exchanged in JSON, carrying the signing time, counters and invoice number, the
 * tax breakdown, verification URL and QR code, journal, messages, signature and encrypted data,
 * totals and the issuer's business and location details.
 */
using System.Collections.Generic;
using Newtonsoft.Json;


namespace PribeTo.LPFR.FiscalDomain.Invoice
{
    public class Result
    {
        [JsonProperty("requestedBy")]
        public string requestedBy { get; set; }
        
        [JsonProperty("sdcDateTime")]
        public string sdcDateTime { get; set; }
        
        [JsonProperty("invoiceCounter")]
        public string invoiceCounter { get; set; }

        [JsonProperty("invoiceCounterExtension")]
        public string invoiceCounterExtension { get; set; }

        [JsonProperty("invoiceNumber")]
        public string invoiceNumber { get; set; }
        
        [JsonProperty("taxItems")]
        public List<TaxItems> taxItems { get; set; }

        [JsonProperty("verificationUrl")]
        public string verificationUrl { get; set; }

        [JsonProperty("verificationQRCode")]
        public string verificationQRCode { get; set; }

        [JsonProperty("journal")]
        public string journal { get; set; }

        [JsonProperty("messages")]
        public string messages { get; set; }

        [JsonProperty("signedBy")]
        public string signedBy { get; set; }

        [JsonProperty("encryptedInternalData")]
        public string encryptedInternalData { get; set; }

        [JsonProperty("signature")]
        public string signature { get; set; }

        [JsonProperty("totalCounter")]
        public int totalCounter { get; set; }

        [JsonProperty("transactionTypeCounter")]
        public int transactionTypeCounter { get; set; }

        [JsonProperty("totalAmount")]
        public decimal totalAmount { get; set; }

        [JsonProperty("taxGroupRevision")]
        public int taxGroupRevision { get; set; }
        
        [JsonProperty("businessName")]
        public string businessName { get; set; }

        [JsonProperty("tin")]
        public string tin { get; set; }

        [JsonProperty("locationName")]
        public string locationName { get; set; }

        [JsonProperty("address")]
        public string address { get; set; }

        [JsonProperty("district")]
        public string district { get; set; }

        [JsonProperty("mrc")]
        public string mrc { get; set; }
    }
}
