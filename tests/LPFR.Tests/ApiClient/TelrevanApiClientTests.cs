/*
 * Runs the TELREVAN API client against the LPFR served on a real loopback port, because the client
 * takes its base URL from config.ini beside the tests. The fixture starts the server and writes
 * that file before the test class is constructed, so the client field can be created at
 * construction. The single test walks through PIN, status, agent details, SDC initialisation, a
 * refused invoice, server errors, card reset and an unreachable URL. Each step depends on the
 * state the earlier steps left.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Fennonia.TELREVAN.ApiClient;
using Newtonsoft.Json;
using PribeTo.LPFR.FiscalDomain;
using PribeTo.LPFR.FiscalDomain.Invoice;
using PribeTo.LPFR.Tests.Api;
using Xunit;

namespace PribeTo.LPFR.Tests.ApiClient
{
    /// <summary>The LPFR on a real loopback port, and config.ini beside the tests naming it.</summary>
    public sealed class LpfrOnLoopback : LpfrHost
    {
        public LpfrOnLoopback()
        {
            // Port 5099 must match the URL written to config.ini below.
            UseKestrel(5099);
            StartServer();
            File.WriteAllText(AppDomain.CurrentDomain.BaseDirectory + "config.ini", "http://127.0.0.1:5099");
        }
    }

    public class TelrevanApiClientTests : IClassFixture<LpfrOnLoopback>
    {
        private readonly LpfrOnLoopback _host;
        private readonly TelrevanApiClient _client = new TelrevanApiClient();

        public TelrevanApiClientTests(LpfrOnLoopback host)
        {
            _host = host;
        }

        [Fact]
        public void Calls_ReachTheLpfrAndParseItsAnswers()
        {
            Assert.Equal("0100", JsonConvert.DeserializeObject<string>(_client.PosaljiPIN("1234")));
            Assert.Equal("A1B2C3D4", JsonConvert.DeserializeObject<TaxCoreStatus>(_client.VratiStatus()).uid);
            // The PIN sent above is what makes the PIN not required here.
            Assert.False(_client.GetStatus().isPinRequired);
            Assert.Equal("Ok", _client.ProveriStatusApija());

            var agent = _client.GetAgentStatus();
            Assert.Equal("5J-0001-A1B2C3D4", agent.SerijskiBroj);
            Assert.Equal(("Test Firma doo", "Prodavnica 1", "Bulevar 1", "100000001"), (agent.NazivPL, agent.NazivProdajnogMesta, agent.Adresa, agent.PIB));
            Assert.Equal("0", agent.BrojNeposlatihRacuna);
            Assert.True(long.Parse(agent.FreeSpace) > 0);
            Assert.Equal(_host.State.CertificateDetails.ExpiryDate, agent.ExpireDate);
            Assert.False(agent.PovezanNaInternet);
            Assert.Equal(agent.JedinstveniId, JsonConvert.DeserializeObject<AgentStatus>(_client.VratiDetaljeSertifikata()).JedinstveniId);

            Assert.Equal("http://127.0.0.1:5100/", _client.GetEnvParameters().Endpoints.TaxCoreApi);

            // InitSdc answers null until NotInitializedSdc has been called, and neither call sets
            // the agent flag.
            Assert.Null(_client.InitSdc());
            Assert.Equal("Ok", _client.NotInitializedSdc());
            Assert.Equal("Ok", _client.InitSdc());
            Assert.False(_host.State.AgentVerifikovao);

            var refused = Assert.Throws<Exception>(() => _client.PosaljiInvoice(new InvoiceRequestDto
            {
                Items = new List<Items> { new Items { Name = "Hleb", Quantity = 1, UnitPrice = 10, TotalAmount = 10, Labels = new[] { "Ђ" } } },
                Payment = new List<Payments> { new Payments { Amount = 10, PaymentType = 1 } }
            }, "request-1"));
            // The refusal text arrives as the thrown message, still in its JSON quotes.
            Assert.Equal("\"Agent nije verifikovan\"", refused.Message);

            var rates = _host.State.TaxRates;
            // Without tax rates both status calls fail with a 500 message; the rates are restored
            // for the rest of the test.
            _host.State.TaxRates = null;
            Assert.StartsWith("500", Assert.Throws<Exception>(() => _client.GetStatus()).Message);
            Assert.StartsWith("500", Assert.Throws<Exception>(() => _client.VratiStatus()).Message);
            _host.State.TaxRates = rates;

            _client.ResetSmartCard();
            Assert.True(_client.GetStatus().isPinRequired);

            // Nothing listens on 5098, so a client built after this write must throw; the URL is
            // put back right away.
            File.WriteAllText(AppDomain.CurrentDomain.BaseDirectory + "config.ini", "http://127.0.0.1:5098");
            Assert.Throws<Exception>(() => new TelrevanApiClient().ResetSmartCard());
            File.WriteAllText(AppDomain.CurrentDomain.BaseDirectory + "config.ini", "http://127.0.0.1:5099");
        }
    }
}
