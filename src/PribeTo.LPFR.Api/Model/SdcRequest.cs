/*
 * String-typed request model that SdcRequestMapper turns into InvoiceRequestDto. Many fields
 * default to "-1", which the mapper treats like an empty string for optional values, leaving the
 * target unset; numbers and type choices stay text until mapping.
 */
using System.Collections.Generic;
using PribeTo.LPFR.FiscalDomain.Invoice;

namespace PribeTo.LPFR.Api.Model
{
    public class SdcRequest
    {
        public List<PaymentsString> Payment { get; set; }

        public Dictionary<string, string> Options { get; set; }
        public string dateAndTimeOfIssue { get; set; } = "-1";
        
        public List<ItemsString> Items { get; set; }
        
        public string cashier { get; set; } = "-1";

        public string buyerId { get; set; } = "-1";

        public string buyerCostCenterId { get; set; } = "-1";

        public string invoiceType { get; set; } = "-1";

        public string transactionType { get; set; } = "-1";

        public string invoiceNumber { get; set; } = "-1";

        public string referentDocumentNumber { get; set; } = "-1";

        public string referentDocumentDt { get; set; } = "-1";
    }

    public class ItemsString
    {
        public string gtin { get; set; } = "-1";
        public string name { get; set; } = "-1";
        public string quantity { get; set; } = "-1";
        public string discount { get; set; } = "-1";
        public string unitPrice { get; set; } = "-1";
        public string totalAmount { get; set; } = "-1";

        /// <summary>
        /// Labels has no default, so it stays null when absent; the mapper reads it for each item.
        /// </summary>
        public string[] Labels { get; set; }
    }

    public class PaymentsString
    {
        public string PaymentType { get; set; } = "-1";
        /// <summary>
        /// Amount is already a decimal, unlike the item numbers, which are parsed from text.
        /// </summary>
        public decimal Amount { get; set; }
    }
}
