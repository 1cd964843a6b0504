/*
 * Hourly task that fetches the tax rates as JSON, deserializes them, persists them, and then
 * replaces the rates held in the application state.
 */
using System;
using Newtonsoft.Json;
using PribeTo.LPFR.Api.Contracts;
using PribeTo.LPFR.Api.Model.Configuration;

namespace PribeTo.LPFR.Api.BackgroundTasks
{
    /// <summary>
    /// Fetches the tax rates from TaxCore at its start and every period, and stores and sets them as Startup does.
    /// </summary>
    public sealed class TaxUpdateService : RecurringTask
    {
        private static readonly TimeSpan Period = TimeSpan.FromHours(1);
        private readonly ITaxCoreApi _api;
        private readonly IStorage _storage;
        private readonly IAppState _state;

        public TaxUpdateService(ITaxCoreApi api, IStorage storage, IAppState state, ILogger logger) : base(Period, logger)
        {
            _api = api ?? throw new ArgumentNullException(nameof(api));
            _storage = storage ?? throw new ArgumentNullException(nameof(storage));
            _state = state ?? throw new ArgumentNullException(nameof(state));
        }

        protected override void Run()
        {
            // The call blocks the timer thread until it completes.
            var taxRatesUpdated = _api.TaxRates().Result;
            // A null reply leaves both the stored and the current rates unchanged until the next
            // tick.
            if (taxRatesUpdated == null)
                return;

            var taxRates = JsonConvert.DeserializeObject<TaxCoreTaxes>(taxRatesUpdated);
            // Storage is written before the state, so the stored rates are never behind the ones
            // in use.
            _storage.SaveTaxRates(taxRates);
            _state.SetTaxRates(taxRates);
            // If CurrentTaxRates is null, the logged groupId is empty.
            Logger.Write(Log.Info("TaxUpdateService", "Tax rates updated", $"groupId: {taxRates.CurrentTaxRates?.groupId}"));
        }
    }
}
