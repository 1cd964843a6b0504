/*
 * Pairs a Request and a Result for Newtonsoft.Json, and InvoiceMapper fills both halves from audit
 * data. Every Request property carries an explicit JsonProperty name, so the JSON keys stay fixed
 * even if the C# names change.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace PribeTo.LPFR.FiscalDomain.Invoice
{
    public class RequestResponseDokumentacija
    {
        public Request request { get; set; }
        public Result result { get; set; }
    }

    public class Request
    {
        [JsonProperty("dateAndTimeOfIssue")]
        public string dateAndTimeOfIssue { get; set; }

        [JsonProperty("cashier")]
        public string cashier { get; set; }

        [JsonProperty("buyerId")]
        public string buyerId { get; set; }

        [JsonProperty("buyerCostCenterId")]
        public string buyerCostCenterId { get; set; }

        [JsonProperty("invoiceType")]
        public int invoiceType { get; set; }

        [JsonProperty("transactionType")]
        public int transactionType { get; set; }

        /// <summary>
        /// The key is "Payment" with a capital P, unlike the camelCase keys around it, and "Items"
        /// below follows the same pattern.
        /// </summary>
        [JsonProperty("Payment")]
        public List<Payment> Payment { get; set; }

        [JsonProperty("invoiceNumber")]
        public string invoiceNumber { get; set; }

        [JsonProperty("referentDocumentNumber")]
        public string referentDocumentNumber { get; set; }

        /// <summary>
        /// The key ends in uppercase DT, while InvoiceRequestDto spells the source property
        /// ReferentDocumentDt.
        /// </summary>
        [JsonProperty("referentDocumentDT")]
        public string referentDocumentDT { get; set; }

        [JsonProperty("options")]
        public Dictionary<string, string> options { get; set; }

        [JsonProperty("Items")]
        public List<Item> Items { get; set; }
    }
}
