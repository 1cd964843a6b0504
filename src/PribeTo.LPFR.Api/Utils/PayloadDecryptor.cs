/*
 * Reads fields back out of the payload that SmartCardHelper.Create builds, at the same fixed
 * offsets. The date is at 0 to 7, the taxpayer ID at 8 to 27 and the buyer ID at 28 to 47. Invoice
 * and transaction type sit at 48 and 49, the amount at 50 to 56 and the category count at 57, with
 * 8-byte categories from 58.
 */
using System;
using System.Linq;
using System.Text;

namespace PribeTo.LPFR.Api.Utils
{
    public class PayloadDecryptor
    {
        private byte[] Payload { get; }

        public PayloadDecryptor(byte[] payload)
        {
            Payload = payload;
        }

        public string GetBuyerId()
        {
            var buyerIdBytes = Payload.Skip(28).Take(20).ToArray();
            // Strips the zero padding, so an empty buyer slot gives an empty string.
            return Encoding.ASCII.GetString(buyerIdBytes).Replace("\0", string.Empty);
        }

        /// <summary>
        /// Reads only the first category: its order byte is at 58, and its 7-byte big-endian amount
        /// at 59 to 65 is divided by 10000.
        /// </summary>
        public decimal GetTaxCategoryAmount()
        {
            var reversedData = new byte[8];
            var taxAmount = Payload.Skip(59).Take(7).ToArray();
            taxAmount.CopyTo(reversedData, 1);
            return (decimal)BitConverter.ToUInt64(reversedData.Reverse().ToArray()) / 10000;
        }

        public int GetTaxCategory()
        {
            var bytes = Payload.Skip(58).Take(1);
            return Convert.ToInt16(bytes.First());
        }

        public int GetCategoriesCount()
        {
            var bytes = Payload.Skip(57).Take(1);
            return Convert.ToInt16(bytes.First());
        }

        public int GetTransactionType()
        {
            var bytes = Payload.Skip(49).Take(1);
            return Convert.ToInt16(bytes.First());
        }

        public int GetInvoiceType()
        {
            var bytes = Payload.Skip(48).Take(1);
            return Convert.ToInt16(bytes.First());
        }

        public DateTime GetDate()
        {
            var bytes = Payload.Take(8);
            // The stored value is big-endian Unix milliseconds, so it is reversed before
            // BitConverter reads it.
            var date = BitConverter.ToInt64(bytes.Reverse().ToArray(), 0);
            return DateTimeOffset.FromUnixTimeMilliseconds(date).UtcDateTime;
        }

        public string GetTaxPayerId()
        {
            var bytes = Payload.Skip(8).Take(20).ToArray();
            return Encoding.ASCII.GetString(bytes).Replace("\0", string.Empty);
        }

        public decimal GetInvoiceAmount()
        {
            var reversedData = new byte[8];
            var invoiceAmount = Payload.Skip(50).Take(7).ToArray();
            invoiceAmount.CopyTo(reversedData, 1);
            return (decimal) BitConverter.ToUInt64(reversedData.Reverse().ToArray()) / 10000;
        }  
    }
}
