/*
 * Persistence for commands, command results, configuration JSON and tax rates.
 */
using System.Collections.Generic;
using PribeTo.LPFR.Api.Model.Configuration;
using PribeTo.LPFR.FiscalDomain.Audit;

namespace PribeTo.LPFR.Api.Contracts
{
    public interface IStorage
    {
        List<Command> LoadCommands();
        void SaveResults(List<CommandsStatusResult> results);
        List<CommandsStatusResult> LoadResults();
        void SaveConfiguration(string json);
        /// <summary>
        /// Rates are saved as an object but loaded back as a string.
        /// </summary>
        void SaveTaxRates(TaxCoreTaxes taxes);
        string LoadTaxRates();
        void SaveCommands(List<Command> commands);
        string LoadConfiguration();
    }
}
