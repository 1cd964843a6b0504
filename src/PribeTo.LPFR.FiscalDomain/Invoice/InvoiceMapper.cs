/*
 * Copies an audited invoice request and its result into the RequestResponseDokumentacija shape,
 * field by field. Each nested list goes through a private Map overload, picked by the list's
 * element type. The public Map reads data.Request and data.Result directly, so both must be
 * non-null, while the list overloads turn a null list into null. Reference-typed values such as
 * the options dictionary and each item's label array are assigned, not cloned, so the output
 * shares those instances with the input.
 */
using System.Linq;
using PribeTo.LPFR.FiscalDomain.Audit;

namespace PribeTo.LPFR.FiscalDomain.Invoice
{
    public class InvoiceMapper
    {
        /// <summary>
        /// Builds the request half and the result half in one object initializer. Scalar fields are
        /// assigned as they are, and only Items, Payment and TaxItems go through the overloads
        /// below, so a field added on either side has to be added here by hand.
        /// </summary>
        public static RequestResponseDokumentacija Map(AuditData data)
        {
            return new RequestResponseDokumentacija
            {
                request = new Request
                {
                    cashier = data.Request.Cashier,
                    Items = Map(data.Request.Items),
                    options = data.Request.Options,
                    Payment = Map(data.Request.Payment),
                    buyerId = data.Request.BuyerId,
                    invoiceNumber = data.Request.InvoiceNumber,
                    invoiceType = data.Request.InvoiceType,
                    transactionType = data.Request.TransactionType,
                    referentDocumentNumber = data.Request.ReferentDocumentNumber,
                    buyerCostCenterId = data.Request.BuyerCostCenterId,
                    referentDocumentDT = data.Request.ReferentDocumentDt,
                    dateAndTimeOfIssue = data.Request.DateAndTimeOfIssue
                },
                result = new Result
                {
                    address = data.Result.Address,
                    invoiceNumber = data.Result.InvoiceNumber,
                    district = data.Result.District,
                    journal = data.Result.Journal,
                    totalAmount = data.Result.TotalAmount,
                    messages = data.Result.Messages,
                    mrc = data.Result.Mrc,
                    signature = data.Result.Signature,
                    tin = data.Result.TIN,
                    businessName = data.Result.BusinessName,
                    invoiceCounter = data.Result.InvoiceCounter,
                    locationName = data.Result.LocationName,
                    requestedBy = data.Result.RequestedBy,
                    signedBy = data.Result.SignedBy,
                    taxItems = Map(data.Result.TaxItems),
                    totalCounter = data.Result.TotalCounter,
                    verificationUrl = data.Result.VerificationUrl,
                    encryptedInternalData = data.Result.EncryptedInternalData,
                    invoiceCounterExtension = data.Result.InvoiceCounterExtension,
                    sdcDateTime = data.Result.SdcDateTime,
                    taxGroupRevision = data.Result.TaxGroupRevision,
                    transactionTypeCounter = data.Result.TransactionTypeCounter,
                    verificationQRCode = data.Result.VerificationQRCode
                }
            };
        }

        /// <summary>
        /// Projects each TaxItem to a new TaxItems with the same five values. The ?. gives null for
        /// a null list, and an empty list yields an empty list.
        /// </summary>
        private static System.Collections.Generic.List<TaxItems> Map(System.Collections.Generic.List<TaxItem> resultTaxItems)
        {
            return resultTaxItems?.Select(x => new TaxItems
            {
                amount = x.Amount,
                label = x.Label,
                rate = x.Rate,
                categoryName = x.CategoryName,
                categoryType = x.CategoryType
            }).ToList();
        }
        /// <summary>
        /// Maps Payments to Payment, keeping amount, payment type and list order. A null input
        /// gives null.
        /// </summary>
        private static System.Collections.Generic.List<Payment> Map(System.Collections.Generic.List<Payments> requestPayment)
        {
            return requestPayment?.Select(p => new Payment
            {
                amount = p.Amount,
                paymentType = p.PaymentType
            }).ToList();
        }

        /// <summary>
        /// Maps each request item to an Item. Labels is the same array reference, so editing one
        /// side's labels changes the other.
        /// </summary>
        private static System.Collections.Generic.List<Item> Map(System.Collections.Generic.List<Items> requestItems)
        {
            return requestItems?.Select(i => new Item
            {
                name = i.Name,
                discount = i.Discount,
                gtin = i.GTIN,
                labels = i.Labels,
                totalAmount = i.TotalAmount,
                quantity = i.Quantity,
                unitPrice = i.UnitPrice
            }).ToList();
        }
    }
}
