/*
 * Checks two audit mappings. InvoiceMapper.Map copies a request and its response into a camel-case
 * audit document that serialises under those names. AuditResponse.Map turns TaxCore's numeric
 * status and command types into enums.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using PribeTo.LPFR.FiscalDomain.Audit;
using PribeTo.LPFR.FiscalDomain.Invoice;
using Xunit;

namespace PribeTo.LPFR.Tests.FiscalDomain
{
    public class MapperTests
    {
        [Fact]
        public void InvoiceMapper_MapsRequestAndResultToTheAuditDocument()
        {
            // A refund is used so that the referent document time is filled and can be checked
            // both in the mapped document and in its JSON.
            var request = JournalTests.Request(0, 1);
            request.BuyerId = "10:100000001";
            var response = JournalTests.Response();

            var doc = InvoiceMapper.Map(new AuditData { Request = request, Result = response });

            Assert.Equal(1, doc.request.transactionType);
            Assert.Equal("10:100000001", doc.request.buyerId);
            Assert.Equal("2026-12-01T10:00:00", doc.request.referentDocumentDT);
            Assert.Equal(new[] { "Hleb", "Mleko" }, doc.request.Items.ConvertAll(i => i.name));
            Assert.Equal(1200.5m, doc.request.Items[1].totalAmount);
            Assert.Equal(2, doc.request.Payment[1].paymentType);
            Assert.Equal("AAAA1111-AAAA1111-9", doc.result.invoiceNumber);
            Assert.Equal(109.14m, doc.result.taxItems[1].amount);
            Assert.Equal("Е", doc.result.taxItems[1].label);
            var json = JsonConvert.SerializeObject(doc);
            Assert.Contains("\"referentDocumentDT\":\"2026-12-01T10:00:00\"", json);
            // The serialised tax item starts with categoryType as 0, even though the response's
            // tax item only set a category name.
            Assert.Contains("\"taxItems\":[{\"categoryType\":0,\"label\":\"Ђ\"", json);
        }

        [Fact]
        public void AuditResponse_MapsStatusAndCommands()
        {
            var response = JsonConvert.DeserializeObject<AuditResponse>(
                "{\"status\":4,\"commands\":[{\"type\":7,\"payload\":\"{}\",\"uid\":\"AAAA1111\"}]}");

            var model = response.Map();

            Assert.Equal(AuditDataStatus.InvoiceVerified, model.AuditDataStatus);
            Assert.Equal(CommandsType.SetTaxCoreConfiguration, Assert.Single(model.Commands).Type);
            // A response that has a status but no commands still maps, and status 2 gives
            // SignatureIsInvalid.
            Assert.Equal(AuditDataStatus.SignatureIsInvalid, new AuditResponse { Status = 2 }.Map().AuditDataStatus);
        }
    }
}
