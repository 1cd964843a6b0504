/*
 * Holds an invoice request as received. Journal prints its cashier, buyer, reference, item and
 * payment lines, and it compares the int InvoiceType and TransactionType against the matching
 * enums.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace PribeTo.LPFR.FiscalDomain.Invoice
{
    public sealed class InvoiceRequestDto
    {
        public string DateAndTimeOfIssue { get; set; }

        public string Cashier { get; set; }

        public string BuyerId { get; set; }

        public string BuyerCostCenterId { get; set; }

        public int InvoiceType { get; set; }

        public int TransactionType { get; set; }

        public List<Payments> Payment { get; set; }

        public string InvoiceNumber { get; set; }

        public string ReferentDocumentNumber { get; set; }

        public string ReferentDocumentDt { get; set; }

        public Dictionary<string, string> Options { get; set; }

        public List<Items> Items { get; set; }

        /// <summary>
        /// Excluded from Newtonsoft.Json serialization in both directions.
        /// </summary>
        [JsonIgnore]
        public string RequestId { get; set; }
    }
}
