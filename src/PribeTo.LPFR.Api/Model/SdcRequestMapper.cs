/*
 * Converts the loosely typed SdcRequest into an InvoiceRequestDto. Map walks payments and items
 * first, parsing numeric text with the en culture and turning type names or digits into integers
 * through three lookup helpers, then copies optional header fields only when they are neither "-1"
 * nor empty, so unset DTO properties keep their defaults. Payment, Items and each item's Labels
 * must be non-null or Map throws.
 */
using System;
using Newtonsoft.Json;
using System.Linq;
using System.Collections.Generic;
using System.Globalization;
using Microsoft.Extensions.Configuration;
using PribeTo.LPFR.FiscalDomain.Invoice;

namespace PribeTo.LPFR.Api.Model
{
    public sealed class SdcRequestMapper
    {
        public static InvoiceRequestDto Map(SdcRequest sdc)
        {
            var result = new InvoiceRequestDto();
            var listPayment = new List<Payments>();
            foreach (var payment in sdc.Payment)
            {
                listPayment.Add(new Payments
                {
                    Amount = payment.Amount,
                    PaymentType = VratiPaymentTypeToInt(payment.PaymentType)
                });
            }

            var listItems = new List<Items>();
            foreach (var items in sdc.Items)
            {
                var item = new Items();
                // GTIN and Discount are copied only when supplied; otherwise the item keeps the
                // Items default.
                if (items.gtin != "-1" && items.gtin != string.Empty)
                {
                    item.GTIN = items.gtin;
                }

                item.Name = items.name;
                // The en culture makes a dot the decimal separator whatever the server culture, so
                // "2.50" gives 2.50; a quantity left at "-1" is parsed as -1, not skipped.
                item.Quantity =
                    Convert.ToDecimal(items.quantity, CultureInfo.GetCultureInfo("en"));
                if (items.discount != "-1" && items.discount != string.Empty)
                {
                    item.Discount = items.discount;
                }

                // Labels are upper-cased so "a" and "A" reach the DTO as the same label.
                item.Labels = items.Labels.Select(s => s.ToUpper()).ToArray();

                item.UnitPrice =
                    Convert.ToDecimal(items.unitPrice, CultureInfo.GetCultureInfo("en"));
                item.TotalAmount =
                    Convert.ToDecimal(items.totalAmount, CultureInfo.GetCultureInfo("en"));
                listItems.Add(item);
            }

            // A null value passes both checks and is copied as null.
            if (sdc.dateAndTimeOfIssue != "-1" && sdc.dateAndTimeOfIssue != string.Empty)
            {
                result.DateAndTimeOfIssue = sdc.dateAndTimeOfIssue;
            }

            if (sdc.cashier != "-1" && sdc.cashier != string.Empty)
            {
                result.Cashier = sdc.cashier;
            }

            if (sdc.buyerId != "-1" && sdc.buyerId != string.Empty)
            {
                result.BuyerId = sdc.buyerId;
            }

            if (sdc.buyerCostCenterId != "-1" && sdc.buyerCostCenterId != string.Empty)
            {
                result.BuyerCostCenterId = sdc.buyerCostCenterId;
            }

            // Both type fields are always set; unrecognised text maps to 0, the same as Normal and
            // Sale.
            result.InvoiceType = VratiInvoiceTypeToInt(sdc.invoiceType);
            result.TransactionType = VratiTransactionTypeToInt(sdc.transactionType);
            result.Payment = listPayment;

            if (sdc.invoiceNumber != "-1" && sdc.invoiceNumber != string.Empty)
            {
                result.InvoiceNumber = sdc.invoiceNumber;
            }

            if (sdc.referentDocumentNumber != "-1" && sdc.referentDocumentNumber != string.Empty)
            {
                result.ReferentDocumentNumber = sdc.referentDocumentNumber;
            }

            if (sdc.referentDocumentDt != "-1" && sdc.referentDocumentDt != string.Empty)
            {
                result.ReferentDocumentDt = sdc.referentDocumentDt;
            }
            
            // Options is assigned by reference only when present, so a null dictionary leaves the
            // DTO's default in place.
            if(sdc.Options != null)
            {
                result.Options = sdc.Options;
            }

            result.Items = listItems;

            return result;
        }
        
        /// <summary>
        /// Matches either the numeric text or the exact name, case-sensitively: "Proforma" or "1"
        /// gives 1, while "proforma", "-1" or null fall through to 0. The checks are independent
        /// and at most one can match.
        /// </summary>
        private static int VratiInvoiceTypeToInt(string s)
        {
            var invoiceTypeInt = 0;
            if (s == "0" || s == "Normal")
            {
                invoiceTypeInt = 0;
            }

            if (s == "1" || s == "Proforma")
            {
                invoiceTypeInt = 1;
            }

            if (s == "2" || s == "Copy")
            {
                invoiceTypeInt = 2;
            }

            if (s == "3" || s == "Training")
            {
                invoiceTypeInt = 3;
            }

            if (s == "4" || s == "Advance")
            {
                invoiceTypeInt = 4;
            }

            return invoiceTypeInt;
        }

        /// <summary>
        /// Same pattern: "1" or "Refund" gives 1; anything else, including the "-1" default, gives
        /// 0.
        /// </summary>
        private static int VratiTransactionTypeToInt(string s)
        {
            var transactionTypeInt = 0;
            if (s == "0" || s == "Sale")
            {
                transactionTypeInt = 0;
            }

            if (s == "1" || s == "Refund")
            {
                transactionTypeInt = 1;
            }

            return transactionTypeInt;
        }

        /// <summary>
        /// Maps digits 0–6 or the names Other through MobileMoney to 0–6; "Card" gives 2, but
        /// "card" gives 0.
        /// </summary>
        private static int VratiPaymentTypeToInt(string s)
        {
            var paymentTypeInt = 0;
            if (s == "0" || s == "Other")
            {
                paymentTypeInt = 0;
            }

            if (s == "1" || s == "Cash")
            {
                paymentTypeInt = 1;
            }

            if (s == "2" || s == "Card")
            {
                paymentTypeInt = 2;
            }

            if (s == "3" || s == "Check")
            {
                paymentTypeInt = 3;
            }

            if (s == "4" || s == "WireTransfer")
            {
                paymentTypeInt = 4;
            }

            if (s == "5" || s == "Voucher")
            {
                paymentTypeInt = 5;
            }

            if (s == "6" || s == "MobileMoney")
            {
                paymentTypeInt = 6;
            }

            return paymentTypeInt;
        }
    }
}
