using System.Linq;

namespace PribeTo.LPFR.Api.Utils
{
    /// <summary>
    /// The card's answer to SignInvoice: the payload's header (date 8, taxpayer TIN 20, buyer id 20, invoice type 1,
    /// transaction type 1, invoice amount 7), the count of invoices of that type (4), the total invoice count (4),
    /// the internal data (256 or 512) and the signature (256).
    /// </summary>
    public sealed class InvoiceCounters
    {
        private const int SignatureLength = 256;

        public InvoiceCounters(byte[] signedInvoice)
        {
            // Offset 48 follows the 8-byte date, 20-byte taxpayer TIN and 20-byte buyer id. Every
            // slice keeps the card's big-endian order.
            InvoiceType = signedInvoice.Skip(48).Take(1).ToArray();
            TransactionType = signedInvoice.Skip(49).Take(1).ToArray();
            InvoiceAmount = signedInvoice.Skip(50).Take(7).ToArray();
            InvoicesOfType = signedInvoice.Skip(57).Take(4).ToArray();
            TransactionTotal = signedInvoice.Skip(61).Take(4).ToArray();
            // Whatever sits between byte 65 and the final 256 bytes is internal data. A 577-byte
            // answer gives 256 bytes; an 833-byte answer gives 512.
            InternalData = signedInvoice.Skip(65).Take(signedInvoice.Length - 65 - SignatureLength).ToArray();
            DigitalSignature = signedInvoice.Skip(signedInvoice.Length - SignatureLength).ToArray();
            Decryptor = new PayloadDecryptor(signedInvoice);
        }

        public byte[] InvoiceType { get; }
        public byte[] TransactionType { get; }
        public byte[] InvoiceAmount { get; }
        public byte[] InvoicesOfType { get; }
        public byte[] TransactionTotal { get; }
        public byte[] InternalData { get; }
        public byte[] DigitalSignature { get; }
        public PayloadDecryptor Decryptor { get; }
    }
}
