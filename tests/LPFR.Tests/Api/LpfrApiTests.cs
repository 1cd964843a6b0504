/*
 * Drives the hosted LPFR over HTTP through one shared LpfrHost, so PIN, agent and card state set
 * by one test carry into the next. Tests that fiscalise call VerifyAgentAndPin first, because the
 * invoice endpoint refuses requests until the agent flag and the PIN are both set. The sale test
 * follows one invoice from the response to the journal text, the verification URL, audit storage,
 * the stored JSON file and the lookup by request id.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PribeTo.LPFR.Api.Contracts;
using PribeTo.LPFR.FiscalDomain.Audit;
using PribeTo.LPFR.FiscalDomain.Invoice;
using Xunit;

namespace PribeTo.LPFR.Tests.Api
{
    public class LpfrApiTests : IClassFixture<LpfrHost>
    {
        private readonly LpfrHost _host;

        public LpfrApiTests(LpfrHost host)
        {
            _host = host;
        }

        [Fact]
        public void Pin_RightAndWrong()
        {
            // The wrong PIN goes first, so the right one then clears its error and leaves the host
            // verified.
            Assert.Equal("2100", _host.Post("api/v3/pin", "9999"));
            Assert.False(_host.State.PinVerified);
            Assert.Contains("2100", _host.State.Errors);

            Assert.Equal("0100", _host.Post("api/v3/pin", "1234"));
            Assert.True(_host.State.PinVerified);
            Assert.DoesNotContain("2100", _host.State.Errors);
        }

        [Fact]
        public void Status_CertificateDetailsAndTest_ComeFromTheCard()
        {
            // Parsed into TaxCoreStatus, so a JSON field that changes name shows up here as a
            // null.
            var status = JsonConvert.DeserializeObject<TaxCoreStatus>(_host.GetString("api/v3/status"));

            Assert.Equal("A1B2C3D4", status.uid);
            Assert.Equal("5J-0001-A1B2C3D4", status.deviceSerialNumber);
            Assert.Equal("PribeTo 2013 doo", status.make);
            Assert.Equal("SE stand-in 1.0.0", status.secureElementVersion);
            Assert.Contains("2805", status.mssc);
            Assert.NotEmpty(status.currentTaxRates.taxCategories);
            Assert.Equal("http://localhost:5100/", status.taxCoreApi);

            var details = _host.GetString("api/VratiDetaljeSertifikata");
            Assert.Contains("CN=Prodavnica 1 A1B2C3D4", details);
            Assert.EndsWith(",TIN=100000001", details);
            Assert.Contains("O=Test Firma doo", _host.GetString("Test"));
        }

        [Fact]
        public void Invoices_AreRefusedWithoutTheAgentsVerificationAndWithoutPin()
        {
            _host.State.AgentVerifikovao = false;
            // With the agent flag false, the answer is this text whatever the PIN state.
            Assert.Equal("Agent nije verifikovan", _host.Post("api/v3/invoices", LpfrHost.Sale));

            _host.State.AgentVerifikovao = true;
            // Leaves the PIN unverified for later tests in this class, which is why they verify
            // again.
            _host.State.PinVerified = false;
            Assert.Equal("1500", _host.Post("api/v3/invoices", LpfrHost.Sale));
            Assert.Contains("1500", _host.State.Errors);
        }

        [Fact]
        public void Invoices_WithAnEmptyItemName_AreRefusedWith2805()
        {
            _host.VerifyAgentAndPin();

            // Only the first item's name is emptied, so the single error names items[0].name.
            var errors = JObject.Parse(_host.Post("api/v3/invoices", LpfrHost.Sale.Replace("\"Hleb\"", "\"\"")));

            Assert.Equal("items[0].name", errors["modelState"][0]["property"]);
            Assert.Equal("2805", errors["modelState"][0]["errors"][0]);
        }

        [Fact]
        public void NormalSale_IsSignedJournaledAndKeptForAudit()
        {
            _host.VerifyAgentAndPin();
            var requestId = Guid.NewGuid().ToString();

            var response = _host.Fiscalise(requestId);

            // The invoice number is the UID twice followed by a counter, and the number after the
            // slash in the counter text must equal that trailing counter.
            Assert.Matches("^A1B2C3D4-A1B2C3D4-[0-9]+$", response.InvoiceNumber);
            Assert.Matches("^[0-9]+/[0-9]+ПП$", response.InvoiceCounter);
            Assert.Equal(response.InvoiceNumber.Split('-')[2], Regex.Match(response.InvoiceCounter, "/([0-9]+)").Groups[1].Value);
            // 2 × 50 + 120 = 220. The tax amounts match 100 × 20 / 120 = 16.67 and 120 × 10 / 110
            // = 10.91.
            Assert.Equal(220m, response.TotalAmount);
            Assert.Equal(new[] { ("Ђ", 16.67m), ("Е", 10.91m) }, response.TaxItems.Select(t => (t.Label, t.Amount)));
            Assert.Contains("Укупан износ:                     220,00", response.Journal);
            Assert.Matches("\r\nПФР број рачуна: +" + response.InvoiceNumber + "\r\n", response.Journal);
            Assert.Equal("iVBORw0KGgo", response.VerificationQRCode.Substring(0, 11));
            Assert.StartsWith("http://127.0.0.1:5100/v/?vl=", response.VerificationUrl);
            // The vl parameter is URL-decoded, then base64-decoded into bytes whose first byte
            // must be 3 and whose next eight bytes must be the UID in ASCII.
            var urlData = Convert.FromBase64String(HttpUtility.UrlDecode(response.VerificationUrl.Split("vl=")[1]));
            Assert.Equal(3, urlData[0]);
            Assert.Equal("A1B2C3D4", System.Text.Encoding.ASCII.GetString(urlData, 1, 8));
            Assert.Equal(response.InvoiceNumber, _host.State.LastPrintedInvoice);

            // Polled for up to ten seconds by request id rather than read once.
            var stored = LpfrHost.Eventually(() => _host.Get<IAuditStorage>().GetByRequestId(requestId), x => x != null);
            Assert.Equal(PackageStatus.Created, stored.PackageStatus);
            Assert.Equal(response.Signature, stored.AuditData.Result.Signature);
            // Audit files sit under the storage root in a folder named by the UID, one JSON file
            // per invoice number.
            var file = $"{_host.Storage}/A1B2C3D4/{response.InvoiceNumber}.json";
            Assert.Equal(stored.AuditPackage.Payload, JsonConvert.DeserializeObject<AuditPackage>(File.ReadAllText(file)).Payload);

            var byRequestId = JsonConvert.DeserializeObject<InvoiceResponse>(_host.GetString("api/v3/invoices/" + requestId));
            Assert.Equal(response.InvoiceNumber, byRequestId.InvoiceNumber);
            Assert.Contains(response.InvoiceNumber, _host.GetString("racuni/0"));
            Assert.DoesNotContain(response.InvoiceNumber, _host.GetString("racuni/1"));

            LpfrHost.Eventually(() => _host.State.SdcDateTime, sdc => sdc > stored.Created); // the SDC clock steps whole seconds
            // The same sale with its options object removed, so the QR code must still be produced
            // when no options are sent.
            var withoutOptions = JsonConvert.DeserializeObject<InvoiceResponse>(_host.Post("api/v3/invoices",
                LpfrHost.Sale.Replace(@"""options"":{""omitQRCodeGen"":""0"",""omitTextualRepresentation"":""0""},", "")));
            Assert.Equal("iVBORw0KGgo", withoutOptions.VerificationQRCode.Substring(0, 11));
        }

        [Fact]
        public void TestSemaphore_StopsAndStartsTheAudit()
        {
            Assert.Equal("User method completed.", _host.Post("TestSemaphore/testsemaphore", ""));
        }

        [Fact]
        public void ResetSmartCard_ForgetsPinCardAndAgent()
        {
            _host.VerifyAgentAndPin();

            // Card state is dropped, yet status must still report the card's UID.
            _host.Post("api/v3/ResetSmartCard", "");

            Assert.False(_host.State.PinVerified);
            Assert.False(_host.State.AgentVerifikovao);
            Assert.Null(_host.State.CertificateDetails);
            Assert.Contains("\"uid\":\"A1B2C3D4\"", _host.GetString("api/v3/status"));
        }

        [Fact]
        public void Swagger_DescribesTheApi()
        {
            var swagger = _host.GetString("swagger/v1/swagger.json");

            Assert.Contains("/api/v3/Invoices", swagger);
            Assert.Contains("/api/v3/Pin", swagger);
        }
    }
}
