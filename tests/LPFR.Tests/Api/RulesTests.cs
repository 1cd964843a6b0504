/*
 * Tests the LPFR's calculation and validation rules directly, without a host: tax splitting over
 * dated rate tables, mapping request names to numbers, text normalisation, the ESIR validator and
 * the byte helpers behind invoice numbers and payloads. All tests share one static AppState with
 * two rate periods: Ђ is 18 % from 2020 and 20 % from 2025, and Е is 10 % in both. The reference
 * date therefore decides which rate applies. The last test builds a payload with SmartCardHelper
 * and reads each field back with PayloadDecryptor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using PCSC;
using PribeTo.LPFR.Api.Controllers;
using PribeTo.LPFR.Api.Exceptions.Validators;
using PribeTo.LPFR.Api.Model;
using PribeTo.LPFR.Api.Model.Configuration;
using PribeTo.LPFR.Api.Poreska;
using PribeTo.LPFR.Api.Utils;
using PribeTo.LPFR.FiscalDomain.Invoice;
using PribeTo.SmartCardReader.Services;
using Xunit;

namespace PribeTo.LPFR.Tests.Api
{
    public class RulesTests
    {
        /// <summary>
        /// Builds one VAT category with orderId 1, whose Ђ rate varies by period and whose Е rate
        /// stays 10.
        /// </summary>
        private static TaxRates Rates(string validFrom, double rateOfDj) => new TaxRates
        {
            validFrom = DateTime.Parse(validFrom),
            taxCategories = new List<TaxCategory>
            {
                new TaxCategory { name = "VAT", orderId = 1, taxRates = new List<TaxRate> { new TaxRate { label = "Ђ", rate = rateOfDj }, new TaxRate { label = "Е", rate = 10 } } }
            }
        };

        private static readonly List<TaxRates> AllRates = new List<TaxRates> { Rates("2020-01-01", 18), Rates("2025-01-01", 20) };

        private static readonly AppState State = new AppState { TaxRates = new TaxCoreTaxes { AllTaxRates = AllRates } };

        /// <summary>
        /// Only the total and the labels matter to the tax calculation, so the rest is left unset.
        /// </summary>
        private static Items Item(decimal total, params string[] labels) => new Items { TotalAmount = total, Labels = labels };

        [Fact]
        public void CalculateTaxItems_SumsPerLabelSplitsMultiLabelItemsAndTakesTheRatesOfTheReferenceDate()
        {
            var util = new ApiUtil(State);

            // Without a reference date the 2025 rate of 20 applies. The single-label Ђ items give
            // 160 × 20 / 120 = 26.67. The item with two labels is split by its combined 30 %: its
            // base is 110 / 1.3 = 84.6154, which adds 16.9231 for Ђ and gives 8.4615 for Е.
            var sale = util.CalculateTaxItems(AllRates, new List<Items> { Item(100, "Ђ"), Item(60, "Ђ"), Item(110, "Ђ", "Е") }, 0, null);
            Assert.Equal(new[] { ("Ђ", 20m, 26.67m + 16.9231m), ("Е", 10m, 8.4615m) }, sale.Select(t => (t.Label, t.Rate, t.Amount)));
            Assert.Equal(1, sale[0].OrderId);

            // A refund dated 2024 takes the 2020 table, so 118 at 18 % carries 18 of tax.
            var refund = util.CalculateTaxItems(AllRates, new List<Items> { Item(118, "Ђ") }, 1, "2024-06-01T10:00:00");
            Assert.Equal(18m, refund.Single().Amount);

            // An unparseable date and a date before the earliest table both throw
            // ArgumentException.
            Assert.Throws<ArgumentException>(() => util.CalculateTaxItems(AllRates, new List<Items> { Item(1, "Ђ") }, 1, "yesterday"));
            Assert.Throws<ArgumentException>(() => util.CalculateTaxItems(AllRates, new List<Items> { Item(1, "Ђ") }, 1, "2019-01-01"));
        }

        [Fact]
        public void SdcRequestMapper_TurnsNamesIntoNumbersAndDropsTheUnsetFields()
        {
            // Names and numbers arrive as strings, and the label is in lower case.
            var sdc = JsonConvert.DeserializeObject<SdcRequest>(@"{""invoiceType"":""Proforma"",""transactionType"":""Refund"",
                ""buyerId"":""10:100000001"",""payment"":[{""amount"":1.5,""paymentType"":""MobileMoney""}],
                ""items"":[{""name"":""Hleb"",""quantity"":""1.5"",""unitPrice"":""2"",""totalAmount"":""3"",""labels"":[""ђ""]}]}");

            // Proforma and Refund both map to 1, MobileMoney to 6, the quantity text to 1.5 and
            // the label to upper case. Fields absent from the JSON stay null.
            var dto = SdcRequestMapper.Map(sdc);

            Assert.Equal((1, 1), (dto.InvoiceType, dto.TransactionType));
            Assert.Equal(6, dto.Payment.Single().PaymentType);
            Assert.Equal(1.5m, dto.Items[0].Quantity);
            Assert.Equal(new[] { "Ђ" }, dto.Items[0].Labels);
            Assert.Null(dto.Items[0].GTIN);
            Assert.Null(dto.Cashier);
            Assert.Null(dto.ReferentDocumentNumber);
            Assert.Equal("10:100000001", dto.BuyerId);
        }

        [Fact]
        public void ValidirajIspravanUnosTeksta_NormalisesTheSpellingOfTheTypes()
        {
            var sdc = new SdcRequest
            {
                invoiceType = "advance", transactionType = "REFUND", cashier = "",
                Payment = new List<PaymentsString> { new PaymentsString { PaymentType = "wiretransfer" }, new PaymentsString { PaymentType = "cheque" } }
            };

            // Types get their canonical spelling, an empty cashier becomes -1 and an unknown
            // payment type becomes empty.
            InvoicesController.ValidirajIspravanUnosTeksta(sdc);

            Assert.Equal(("Advance", "Refund", "-1"), (sdc.invoiceType, sdc.transactionType, sdc.cashier));
            Assert.Equal(new[] { "WireTransfer", "" }, sdc.Payment.Select(p => p.PaymentType));
        }

        /// <summary>
        /// A request that passes every check; each theory row breaks it with a single replacement.
        /// </summary>
        private const string Valid = @"{""invoiceType"":""0"",""transactionType"":""0"",""payment"":[{""amount"":10,""paymentType"":""1""}],
            ""items"":[{""name"":""Hleb"",""quantity"":""1"",""unitPrice"":""10"",""totalAmount"":""10"",""labels"":[""Ђ""]}]}";

        /// <summary>
        /// Rows cover a missing field, an unknown name, a 51-character cashier, out-of-range and
        /// empty options, a cost centre without a buyer, invalid dates, badly shaped referent
        /// numbers, a quantity with four decimals, a price with three, an unknown label and a
        /// non-numeric total. The gtin row appends an item lacking every other field, yet only one
        /// error is expected, which only stopping at the first failure gives.
        /// </summary>
        [Theory]
        [InlineData(@"""invoiceType"":""0"",", "", "invoiceType", "2800")]
        [InlineData(@"""paymentType"":""1""", @"""paymentType"":""cheque""", "paymentType", "2805")]
        [InlineData(@"""invoiceType"":""0"",", @"""invoiceType"":""0"",""cashier"":""123456789012345678901234567890123456789012345678901"",", "cashier", "2804")]
        [InlineData(@"""invoiceType"":""0"",", @"""invoiceType"":""0"",""options"":{""omitQRCodeGen"":""2""},", "options.omitQRCodeGen", "2805")]
        [InlineData(@"""invoiceType"":""0"",", @"""invoiceType"":""0"",""options"":{""omitQRCodeGen"":""2"",""omitTextualRepresentation"":""0""},", "options.omitQRCodeGen", "2805")]
        [InlineData(@"""invoiceType"":""0"",", @"""invoiceType"":""0"",""buyerCostCenterId"":""12"",", "buyerId", "2800")]
        [InlineData(@"""invoiceType"":""0"",", @"""invoiceType"":""0"",""options"":{""omitQRCodeGen"":""""},", "options.omitQRCodeGen", "2800")]
        [InlineData(@"""transactionType"":""0"",", @"""transactionType"":""0"",""referentDocumentDt"":""2026-13-45"",", "referentDocumentDT", "2805")]
        [InlineData(@"""labels"":[""Ђ""]}]", @"""labels"":[""Ђ""]},{""gtin"":""123""}]", "items[0].gtin", "2803")]
        [InlineData(@"""transactionType"":""0"",", @"""transactionType"":""1"",""referentDocumentNumber"":""ABC-1"",", "referentDocumentNumber", "2806")]
        [InlineData(@"""transactionType"":""0"",", @"""transactionType"":""1"",""referentDocumentNumber"":""ABCD1234-1"",", "referentDocumentNumber", "2806")]
        [InlineData(@"""transactionType"":""0"",", @"""transactionType"":""1"",""referentDocumentNumber"":""ABC1"",", "referentDocumentNumber", "2806")]
        [InlineData(@"""invoiceType"":""0"",", @"""invoiceType"":""0"",""dateAndTimeOfIssue"":""2026-12-10T10:00:00?"",", "dateAndTimeOfIssue", "2805")]
        [InlineData(@"""quantity"":""1""", @"""quantity"":""1.0005""", "items[0].quantity", "2804")]
        [InlineData(@"""labels"":[""Ђ""]", @"""labels"":[""Q""]", "items[0].labels[0]", "2310")]
        [InlineData(@"""unitPrice"":""10""", @"""unitPrice"":""10.001""", "items[0].unitPrice", "2804")]
        [InlineData(@"""totalAmount"":""10""", @"""totalAmount"":""ten""", "items[0].totalAmount", "2805")]
        public void EsirValidator_StopsAtTheFirstFailingCheck(string replace, string with, string property, string code)
        {
            // The unaltered request must pass first, so any failure below comes from the
            // replacement alone.
            Assert.Null(new EsirValidator(JsonConvert.DeserializeObject<SdcRequest>(Valid), new TestPoreskaConnection(), State).Validate(true));

            var errors = new EsirValidator(JsonConvert.DeserializeObject<SdcRequest>(Valid.Replace(replace, with)), new TestPoreskaConnection(), State).Validate(true);

            var error = Assert.Single(errors.ModelState);
            Assert.Equal((property, code), (error.Property, error.Errors.Single()));
        }

        [Fact]
        public void EsirValidator_WithoutStopping_GathersEveryFailingCheck()
        {
            // Two faults: an empty item name and a missing transaction type.
            var sdc = JsonConvert.DeserializeObject<SdcRequest>(Valid.Replace(@"""name"":""Hleb""", @"""name"":""""").Replace(@"""transactionType"":""0"",", ""));

            var errors = new EsirValidator(sdc, new TestPoreskaConnection(), State).Validate(false);

            // The errors come in the order of the validator's checks, with the transaction type
            // before the items.
            Assert.Equal(new[] { "transactionType", "items[0].name" }, errors.ModelState.Select(e => e.Property));
        }

        [Fact]
        public void ByteUtil_AmountsAndPaddedTexts()
        {
            // 1234.56785 × 10 000 = 12 345 678.5, which is stored as 12 345 679 in seven
            // big-endian bytes.
            var amount = ByteUtil.ConvertAmountToUInt64_7_ByteBigEndianArray(1234.56785m);
            Assert.Equal(7, amount.Length);
            Assert.Equal(12345679UL, ByteUtil.From7Bytes(amount));
            // The text is left-padded with zero bytes to the requested length.
            Assert.Equal(new byte[] { 0, 0, (byte)'1', (byte)'2' }, ByteUtil.ToLengthByteArray("12", 4));
            // The expected value is the Unix milliseconds of 2025-12-10 12:00 read as UTC.
            Assert.Equal(1765368000000UL, ByteUtil.ToLong(new DateTime(2025, 12, 10, 12, 0, 0)));
            // The counter bytes are read big-endian: 1 × 256 + 2 = 258.
            Assert.Equal("A-B-258", ApiUtil.GenerateInvoiceNumber("A", "B", new byte[] { 0, 0, 1, 2 }));
            Assert.Equal("РР", ApiUtil.GetInvoiceSuffix(InvoiceType.Proforma, TransactionType.Refund));
        }

        [Fact]
        public void PayloadDecryptor_ReadsBackThePayloadThatSmartCardHelperBuilds()
        {
            // A card service over a PC/SC context factory, which the SmartCardHelper constructor
            // takes.
            var card = new CardReaderService(new ApduCommandService(new ContextFactory()));
            var request = new InvoiceRequestDto { InvoiceType = 4, TransactionType = 1, BuyerId = "10:123", Items = new List<Items> { Item(12.5m), Item(10m) } };
            var taxItems = new List<TaxItem> { new TaxItem { OrderId = 3, Amount = 2.08m } };
            var now = new DateTimeOffset(2026, 12, 10, 8, 30, 0, TimeSpan.Zero);

            // The time goes in as Unix milliseconds and must come back as the same UTC instant.
            var payload = new SmartCardHelper(card, State).CreatePayload(request, now.ToUnixTimeMilliseconds(), taxItems, "100000001");
            var decryptor = new PayloadDecryptor(payload);

            Assert.Equal(66, payload.Length);
            Assert.Equal(now.UtcDateTime, decryptor.GetDate());
            Assert.Equal("100000001", decryptor.GetTaxPayerId());
            Assert.Equal("10:123", decryptor.GetBuyerId());
            Assert.Equal((4, 1), (decryptor.GetInvoiceType(), decryptor.GetTransactionType()));
            // The invoice amount is the sum of the item totals, 12.5 + 10 = 22.5. The single tax
            // item supplies the category count, the order id and the amount.
            Assert.Equal(22.5m, decryptor.GetInvoiceAmount());
            Assert.Equal((1, 3, 2.08m), (decryptor.GetCategoriesCount(), decryptor.GetTaxCategory(), decryptor.GetTaxCategoryAmount()));
        }
    }
}
