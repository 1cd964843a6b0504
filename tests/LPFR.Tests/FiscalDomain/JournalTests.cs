/*
 * Checks the 40-character text receipt that Journal.VratiJournalString builds from an invoice
 * request and response, in sale, refund and copy layouts. Request and Response build shared
 * inputs, which MapperTests also uses.
 */
using System;
using System.Collections.Generic;
using PribeTo.LPFR.FiscalDomain.Invoice;
using PribeTo.LPFR.FiscalDomain.ValueObjects;
using Xunit;

namespace PribeTo.LPFR.Tests.FiscalDomain
{
    public class JournalTests
    {
        /// <summary>
        /// Only a refund (transaction type 1) gets a referent document number and time. The second
        /// item's empty GTIN makes its name line start with the name alone.
        /// </summary>
        internal static InvoiceRequestDto Request(int invoiceType, int transactionType) => new InvoiceRequestDto
        {
            InvoiceType = invoiceType,
            TransactionType = transactionType,
            Cashier = "Ana",
            ReferentDocumentNumber = transactionType == 1 ? "AAAA1111-AAAA1111-7" : null,
            ReferentDocumentDt = transactionType == 1 ? "2026-12-01T10:00:00" : null,
            Items = new List<Items>
            {
                new Items { GTIN = "12345678", Name = "Hleb", Quantity = 2, UnitPrice = 50, TotalAmount = 100, Labels = new[] { "Ђ" } },
                new Items { GTIN = "", Name = "Mleko", Quantity = 1, UnitPrice = 1200.5m, TotalAmount = 1200.5m, Labels = new[] { "Е" } }
            },
            Payment = new List<Payments> { new Payments { Amount = 1100, PaymentType = 1 }, new Payments { Amount = 250, PaymentType = 2 } }
        };

        internal static InvoiceResponse Response() => new InvoiceResponse
        {
            TIN = "100000001", BusinessName = "Firma doo", LocationName = "Prodavnica 1", Address = "Bulevar 1", District = "Beograd",
            TotalAmount = 1300.5m, SdcDateTime = "2026-12-10T14:05:06", InvoiceNumber = "AAAA1111-AAAA1111-9", InvoiceCounter = "8/9ПП",
            TaxItems = new List<TaxItem>
            {
                new TaxItem { Label = "Ђ", CategoryName = "ECAL", Rate = 20, Amount = 16.67m },
                new TaxItem { Label = "Е", CategoryName = "ECAL", Rate = 10, Amount = 109.14m }
            }
        };

        /// <summary>
        /// Splitting on CRLF makes element n the receipt's nth line. Every index asserted below
        /// depends on that exact layout.
        /// </summary>
        private static string[] Lines(int invoiceType, int transactionType) =>
            new Journal().VratiJournalString(Request(invoiceType, transactionType), Response()).Split("\r\n");

        [Fact]
        public void NormalSale_HasHeaderItemsTotalsChangeTaxesAndEnd()
        {
            var l = Lines(0, 0);

            Assert.Equal("============ ФИСКАЛНИ РАЧУН ============", l[0]);
            Assert.Equal(new[] { "100000001", "Firma doo", "Prodavnica 1", "Bulevar 1", "Beograd" }, l[1..6]);
            Assert.Equal("Касир:                               Ana", l[6]);
            Assert.Equal("-------------ПРОМЕТ ПРОДАЈА-------------", l[7]);
            // Each item takes two lines: first GTIN, name and bracketed label, then unit price,
            // quantity and total, with a dot for thousands and a comma for decimals.
            Assert.Equal("12345678 Hleb                        (Ђ)", l[11]);
            Assert.Equal("           50,00      2,00        100,00", l[12]);
            Assert.Equal("Mleko                                (Е)", l[13]);
            Assert.Equal("           1.200,50   1,00      1.200,50", l[14]);
            Assert.Equal("Укупан износ:                   1.300,50", l[16]);
            Assert.Equal("Готовина:                       1.100,00", l[17]);
            Assert.Equal("Платна картица:                   250,00", l[18]);
            // The change is the payments minus the total: 1100 + 250 − 1300.50 = 49.50.
            Assert.Equal("Повраћај:                          49,50", l[19]);
            Assert.Equal("Ђ          ECAL     20,00%         16,67", l[22]);
            Assert.Equal("Е          ECAL     10,00%        109,14", l[23]);
            // This is the sum of the response's tax items: 16.67 + 109.14 = 125.81.
            Assert.Equal("Укупан износ пореза:              125,81", l[25]);
            // The SDC time is rewritten from the response's ISO form into day.month.year
            // hour:minute:second.
            Assert.Equal("ПФР време:           10.12.2026 14:05:06", l[27]);
            Assert.Equal("ПФР број рачуна:     AAAA1111-AAAA1111-9", l[28]);
            Assert.Equal("Бројач рачуна:                     8/9ПП", l[29]);
            Assert.Equal("======== КРАЈ ФИСКАЛНОГ РАЧУНА =========", l[31]);
        }

        [Fact]
        public void NormalRefund_HasReferenceLinesNegativeItemsAndNoChange()
        {
            var l = Lines(0, 1);

            Assert.Equal("Реф. број:           AAAA1111-AAAA1111-7", l[7]);
            Assert.Equal("Реф. време:          2026-12-01T10:00:00", l[8]);
            Assert.Equal("-----------ПРОМЕТ РЕФУНДАЦИЈА-----------", l[9]);
            // Refund item totals are printed as negative.
            Assert.Equal("           50,00      2,00       -100,00", l[14]);
            Assert.DoesNotContain(l, x => x.StartsWith("Повраћај:"));
        }

        [Fact]
        public void Copy_IsMarkedAsNotFiscal()
        {
            var l = Lines(2, 0);

            Assert.Equal("======= ОВО НИЈЕ ФИСКАЛНИ РАЧУН ========", l[0]);
            Assert.Equal("-------------КОПИЈА ПРОДАЈА-------------", l[7]);
            Assert.Contains("ОВО НИЈЕ ФИСКАЛНИ РАЧУН", l);
            // The copy footer is checked as the second-to-last element of the split.
            Assert.Equal("======= ОВО НИЈЕ ФИСКАЛНИ РАЧУН ========", l[^2]);
        }
    }
}
