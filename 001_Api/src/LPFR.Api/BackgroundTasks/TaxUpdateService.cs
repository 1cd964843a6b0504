using System;
using System.Threading;
using Newtonsoft.Json;
using PribeTo.LPFR.Api.Contracts;
using PribeTo.LPFR.Api.Model.Configuration;

namespace PribeTo.LPFR.Api.BackgroundTasks
{
    /// <summary>
    /// Fetches the tax rates from TaxCore at its start and every period, and stores and sets them as Startup does.
    /// </summary>
    public sealed class TaxUpdateService : IDisposable
    {
        private static readonly TimeSpan Period = TimeSpan.FromHours(1);
        private readonly ITaxCoreApi _api;
        private readonly IStorage _storage;
        private readonly IAppState _state;
        private readonly ILogger _logger;
        private Timer _timer;

        public TaxUpdateService(ITaxCoreApi api, IStorage storage, IAppState state, ILogger logger)
        {
            _api = api ?? throw new ArgumentNullException(nameof(api));
            _storage = storage ?? throw new ArgumentNullException(nameof(storage));
            _state = state ?? throw new ArgumentNullException(nameof(state));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public void StartRecurringTask()
        {
            _timer?.Dispose();
            _timer = new Timer(_ => Update(), null, TimeSpan.Zero, Period);
        }

        // the container disposes it with the host: no tick after the LPFR stops
        public void Dispose()
        {
            _timer?.Dispose();
        }

        private void Update()
        {
            try
            {
                var taxRatesUpdated = _api.TaxRates().Result;
                if (taxRatesUpdated == null)
                    return;

                var taxRates = JsonConvert.DeserializeObject<TaxCoreTaxes>(taxRatesUpdated);
                _storage.SaveTaxRates(taxRates);
                _state.SetTaxRates(taxRates);
                _logger.Write(Log.Info("TaxUpdateService", "Tax rates updated", $"groupId: {taxRates.CurrentTaxRates?.groupId}"));
            }
            catch (Exception e)
            {
                _logger.Write(Log.Error("TaxUpdateService", "Update failed", e.Message));
            }
        }
    }
}
