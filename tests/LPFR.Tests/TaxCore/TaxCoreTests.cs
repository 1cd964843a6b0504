/*
 * Runs the LPFR host against a TaxCoreServer and checks the audit cycle, the token cache, the
 * startup refresh of configuration and tax rates, the tax update task and the VPFR status. Both
 * fixtures live for the whole class, so the server and the host's state, storage and card are
 * shared between tests. Most tests call VerifyAgentAndPin first and use Eventually to wait for
 * background work rather than asserting at once.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using PribeTo.LPFR.Api.BackgroundTasks;
using PribeTo.LPFR.Api.Contracts;
using PribeTo.LPFR.Api.Model.Configuration;
using PribeTo.LPFR.Api.Utils;
using PribeTo.LPFR.FiscalDomain.Audit;
using PribeTo.LPFR.FiscalDomain.Invoice;
using PribeTo.LPFR.Tests.Api;
using PribeTo.SmartCardReader.Interfaces;
using TaxCore.StandIn;
using Xunit;

namespace PribeTo.LPFR.Tests.TaxCore
{
    /// <summary>The TaxCore stand-in on the address of the LPFR's Config.json.</summary>
    public sealed class TaxCoreStandIn : IDisposable
    {
        private readonly TaxCoreServer _server = new TaxCoreServer("http://127.0.0.1:5100/", TimeSpan.FromHours(1));

        /// <summary>
        /// Disposing the fixture stops the server after the class's last test.
        /// </summary>
        public void Dispose() => _server.Dispose();
    }

    public class TaxCoreTests : IClassFixture<TaxCoreStandIn>, IClassFixture<LpfrHost>
    {
        private readonly LpfrHost _host;

        /// <summary>
        /// standIn is taken only so that xUnit creates the server for this class; it is not kept,
        /// and the server lives until the fixture is disposed.
        /// </summary>
        public TaxCoreTests(TaxCoreStandIn standIn, LpfrHost host)
        {
            _host = host;
        }

        private ulong CardSum()
        {
            // Only the running sum is needed, so the ratio to the limit is discarded.
            ByteUtil.SumToLimitRatio(_host.Get<ICardReaderService>(), out var sum, out _);
            return sum;
        }

        [Fact]
        public void AuditService_SendsThePackagesExecutesTheCommandsAndEndsTheAudit_ARefusedPackageStays()
        {
            _host.VerifyAgentAndPin();
            // This marker is checked at the end: finding it replaced shows that the audit's
            // commands reloaded the configuration.
            _host.State.Configuration.EnvironmentName = "before the audit";
            var started = DateTime.Now;
            var storage = _host.Get<IAuditStorage>();
            var first = _host.Fiscalise("first");
            var created = LpfrHost.Eventually(() => storage.GetByRequestId("first"), x => x != null).Created;
            LpfrHost.Eventually(() => _host.State.SdcDateTime, sdc => sdc > created); // the SDC clock steps whole seconds
            var invoices = new[] { first, _host.Fiscalise("second") };
            var forged = LpfrHost.Eventually(() => storage.GetByRequestId("second"), x => x != null).AuditData;
            // The second invoice's audit data is altered after signing and packed again, so this
            // package should be refused and remain in storage.
            forged.Result.InvoiceNumber = "A1B2C3D4-A1B2C3D4-0";
            forged.Result.TotalAmount += 1;
            storage.CreatePackage(new AuditDataStorage
            {
                AuditData = forged, AuditPackage = _host.Get<ISmartCardHelper>().CreatePackage(forged),
                PackageStatus = PackageStatus.Created, Created = DateTime.Now, StatusChanged = DateTime.Now
            });
            // The signed invoices have put a sum on the card, which the end of the audit is
            // expected to clear.
            Assert.NotEqual(0UL, CardSum());

            // an invoice refused for a wrong PIN tries it once, so the card stays open, and lets the audit go on
            var last = storage.GetAll().Max(x => x.Created);
            // Waits until the clock passes the newest package, so the next invoice falls in a
            // later second than every stored package.
            LpfrHost.Eventually(() => _host.State.SdcDateTime, sdc => sdc > last);
            _host.State.Pin = "9999";
            // 1500 is the code returned for the invoice refused under the wrong PIN, and 0100 the
            // code for the accepted PIN.
            Assert.Equal("1500", _host.Post("api/v3/invoices", LpfrHost.Sale));
            Assert.Equal("0100", _host.Post("api/v3/pin", "1234"));
            _host.Get<IAudit>().ExecuteCommands(new AuditResponseModel { AuditDataStatus = AuditDataStatus.InvoiceVerified }); // no commands: logged, the LPFR goes on

            // Waits up to 60 for the refused package to be the only one left and for the card sum
            // to return to zero, which marks the end of the audit.
            var left = LpfrHost.Eventually(() => storage.GetAll(), all => all.Count == 1 && CardSum() == 0, 60);

            Assert.Equal(forged.Result.InvoiceNumber, Assert.Single(left).AuditData.Result.InvoiceNumber);
            Assert.Equal(PackageStatus.Created, left[0].PackageStatus);
            Assert.Equal(0UL, CardSum());
            // The JSON files of the accepted invoices are gone from the card UID's folder after
            // the audit.
            Assert.All(invoices, i => Assert.False(File.Exists($"{_host.Storage}/A1B2C3D4/{i.InvoiceNumber}.json")));
            Assert.Contains(_host.State.LastInvoiceNumber, invoices.Select(i => i.InvoiceNumber));
            Assert.True(_host.State.LastSentPackage >= started);
            Assert.Equal("TaxCore stand-in http://127.0.0.1:5100/", _host.State.Configuration.EnvironmentName);
            // Waits briefly for stored commands and expects none, so the commands received during
            // the audit are not left in storage.
            Assert.Empty(LpfrHost.Eventually(() => _host.Get<IStorage>().LoadCommands(), c => c.Count > 0, 2));
        }

        [Fact]
        public void Token_IsFetchedKeptWhileValidAndRenewedWhenExpired()
        {
            _host.VerifyAgentAndPin();
            var state = _host.State;
            var api = _host.Get<ITaxCoreApi>();

            // Fetching the first token under a different culture checks that its expiry, about one
            // hour ahead, does not depend on the current date format.
            state.Token = null;
            var culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("sr-Latn-RS");
            var token = state.GetToken();
            CultureInfo.CurrentCulture = culture;
            Assert.InRange(token.ExpireAt, DateTime.Now.AddMinutes(59), DateTime.Now.AddMinutes(61));
            // While the token is valid, GetToken returns the same instance.
            Assert.Same(token, state.GetToken());
            Assert.NotNull(api.Configuration().Result);

            state.Token = new AuthToken("expired", DateTime.Now.AddSeconds(-1));
            Assert.NotEqual("expired", state.GetToken().Token);

            state.Token = new AuthToken("unknown", DateTime.Now.AddHours(1));
            // A token that TaxCore does not recognise makes the call return null instead of
            // throwing.
            Assert.Null(api.TaxRates().Result);

            state.Token = null;
            state.PinVerified = false;
            // With no token and an unverified PIN, GetToken refuses to fetch a new token.
            Assert.Throws<InvalidOperationException>(() => state.GetToken());
        }

        [Fact]
        public void StartUp_RefreshesConfigurationAndTaxRatesFromTaxCore()
        {
            var folder = Path.GetDirectoryName(typeof(AppState).Assembly.Location);
            // Writes stale values into the files beside the API assembly, so the new host's
            // startup must replace them with values from TaxCore.
            File.WriteAllText(folder + "/Config.json", File.ReadAllText(folder + "/Config.json").Replace("Stand-in", "Old"));
            File.WriteAllText(folder + "/TaxRates.json", File.ReadAllText(folder + "/TaxRates.json").Replace("\"groupId\": 6", "\"groupId\": 1"));

            // This separate host starts with a verified PIN in its settings, so startup can reach
            // TaxCore without VerifyAgentAndPin. The host is disposed when the test ends.
            using var host = new LpfrHostWithPin();

            Assert.Equal("TaxCore stand-in http://127.0.0.1:5100/", host.State.Configuration.EnvironmentName);
            Assert.Equal(7, host.State.TaxRates.CurrentTaxRates.groupId);
            // The refreshed values are written back to both files, not only kept in memory.
            Assert.Contains("TaxCore stand-in http://127.0.0.1:5100/", File.ReadAllText(folder + "/Config.json"));
            Assert.Equal(7, JsonConvert.DeserializeObject<TaxCoreTaxes>(File.ReadAllText(folder + "/TaxRates.json")).CurrentTaxRates.groupId);
        }

        private sealed class LpfrHostWithPin : LpfrHost
        {
            protected override Dictionary<string, string> Settings => new Dictionary<string, string>
            {
                ["AppState:Pin"] = "1234", ["AppState:PinVerified"] = "true"
            };
        }

        [Fact]
        public void TaxUpdateService_FetchesStoresAndSetsTheTaxRates()
        {
            _host.VerifyAgentAndPin();
            // Setting group 1 first means that reading group 7 later shows the task's fetch took
            // effect.
            _host.State.SetTaxRates(new TaxCoreTaxes { CurrentTaxRates = new TaxRates { groupId = 1 } });

            _host.Get<TaxUpdateService>().StartRecurringTask();

            Assert.Equal(7, LpfrHost.Eventually(() => _host.State.TaxRates.CurrentTaxRates.groupId, id => id == 7));
            Assert.Equal(2, _host.State.TaxRates.AllTaxRates.Count);
        }

        [Fact]
        public void VpfrStatus_IsTaxCoresStatusWithTheLpfrsOwnFields()
        {
            // The VPFR status combines TaxCore's fields, the software version and current tax
            // rates, with the LPFR's own make, UID, device serial number and secure element
            // version.
            var status = JsonConvert.DeserializeObject<TaxCoreStatus>(_host.GetString("api/v3/VpfrStatus"));

            Assert.Equal("stand-in 1.0", status.softwareVersion);
            Assert.Equal(7, status.currentTaxRates.groupId);
            Assert.Equal("PribeTo 2013 doo", status.make);
            Assert.Equal("A1B2C3D4", status.uid);
            Assert.Equal("5J-0001-A1B2C3D4", status.deviceSerialNumber);
            Assert.Equal("SE stand-in 1.0.0", status.secureElementVersion);
        }
    }
}
