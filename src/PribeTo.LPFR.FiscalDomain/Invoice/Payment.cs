/*
 * Payment kinds and a payment entry that records its kind as a plain int.
 */
using Newtonsoft.Json;

namespace PribeTo.LPFR.FiscalDomain.Invoice
{
    public enum PaymentType
    {
        Other = 0,
        Cash = 1,
        Card = 2,
        Check = 3,
        WireTransfer = 4,
        Voucher = 5,
        MobileMoney = 6,
    }
    
    public class Payment
    {
        [JsonProperty("amount")]
        public decimal amount { get; set; }
        
        [JsonProperty("paymentType")]
        public int paymentType { get; set; }
    }
}
