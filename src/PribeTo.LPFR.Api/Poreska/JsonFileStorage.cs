/*
 * Persists the card's pending commands and command results as JSON files, under folders named
 * after the certificate's unique identifier below the configured storage root. The constructor
 * creates the folders and loads any existing files into two in-memory lists. After that, the load
 * methods return those lists and the save methods append to them and rewrite the whole file.
 * Configuration and tax-rate JSON are kept separately, under the execution path, and are read from
 * disk on each call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using PribeTo.LPFR.Api.Contracts;
using PribeTo.LPFR.Api.Model.Configuration;
using PribeTo.LPFR.FiscalDomain.Audit;

namespace PribeTo.LPFR.Api.Poreska
{
    public sealed class JsonFileStorage :IStorage
    {
        private const string CommandsFileName = "Commands.sp";
        private const string ResultsFileName = "Results.sp";
        private readonly ILogger _logger;
        private readonly string _commandsFolder;
        private readonly string _path;
        private readonly string _resultsFolder;
        private IAppState State { get; }
        /// <summary>
        /// Holds every command saved so far, seeded from Commands.sp in the constructor; each
        /// SaveCommands call appends here and rewrites the file from this list.
        /// </summary>
        private List<Command> _commands = new();
        /// <summary>
        /// Ignoring nulls keeps null properties out of the command and results files; SaveTaxRates
        /// uses default settings, so nulls are written there.
        /// </summary>
        private readonly Newtonsoft.Json.JsonSerializerSettings _options = new() { NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore };
        private List<CommandsStatusResult> _results = new();


        public JsonFileStorage(IAppState state, ILogger logger)
        {
            State = state ?? throw new ArgumentNullException(nameof(state));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));


            // A card's unique identifier gives it its own folder, so its commands and results are
            // kept apart from those of other cards.
            var relativeFolder = State.CertificateDetails.UniqueIdentifier;

            _path = State.SettingsJson.StorageRootFolder;

            _commandsFolder = relativeFolder + ".Commands";
            _resultsFolder = relativeFolder + ".Results";

            // The folder paths here are joined to the root with no separator, while the file paths
            // further down insert "/" between them.
            if (!Directory.Exists(_path + relativeFolder))
                Directory.CreateDirectory(_path + relativeFolder);

            if (!Directory.Exists(_path + _commandsFolder))
                Directory.CreateDirectory(_path + _commandsFolder);

            if (!Directory.Exists(_path + _resultsFolder))
                Directory.CreateDirectory(_path + _resultsFolder);

            var commandsFile = _path + "/" + _commandsFolder + "/" + CommandsFileName;
            var resultsFile = _path + "/" + _resultsFolder + "/" + ResultsFileName;
            // If a file is absent, its list stays the empty list from the field initializer.
            if (File.Exists(commandsFile))
                _commands = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Command>>(File.ReadAllText(commandsFile));

            if (File.Exists(resultsFile))
                _results = Newtonsoft.Json.JsonConvert.DeserializeObject<List<CommandsStatusResult>>(File.ReadAllText(resultsFile));
        }

        public List<Command> LoadCommands()
        {
            // Returns the cached list itself rather than a copy, so changes the caller makes show
            // up in later saves.
            return _commands;
        }

        public void SaveResults(List<CommandsStatusResult> results)
        {

            if (results == null)
                return;

            // Results accumulate and are never removed here, so the file grows with every call; a
            // null argument leaves both the list and the file untouched.
            _results.AddRange(results);

            var output = Newtonsoft.Json.JsonConvert.SerializeObject(_results, _options);

            File.WriteAllText(_path + "/" + _resultsFolder + "/" + ResultsFileName, output);
        }

        public List<CommandsStatusResult> LoadResults()
        {
            return _results;
        }

        public void SaveConfiguration(string json)
        {
            _logger.Write(Log.Debug("Storage-SaveConfiguration","",""));
            File.WriteAllText(State.ExecutionPath + "/Config.json", json);
        }

        public void SaveTaxRates(TaxCoreTaxes taxes)
        {
            _logger.Write(Log.Debug("Storage-TaxRates", "", ""));
            var json = Newtonsoft.Json.JsonConvert.SerializeObject(taxes);
            File.WriteAllText(State.ExecutionPath + "/TaxRates.json", json);
        }

        /// <summary>
        /// Returns the raw JSON text, or null when no tax rates have been saved yet.
        /// </summary>
        public string LoadTaxRates()
        {
            if (!File.Exists(State.ExecutionPath + "/TaxRates.json"))
                return null;

            var rates = File.ReadAllText(State.ExecutionPath + "/TaxRates.json");
            return rates;
        }

        public void SaveCommands(List<Command> commands)
        {
            // The new commands are appended to those already cached and the whole list is written
            // again. For example, 2 loaded plus 3 new gives a file of 5.
            _commands.AddRange(commands);
            
            var output = Newtonsoft.Json.JsonConvert.SerializeObject(_commands, _options);
            File.WriteAllText(_path + "/" + _commandsFolder + "/" + CommandsFileName, output);
        }

        /// <summary>
        /// Returns the raw configuration JSON, or null if SaveConfiguration has never written the
        /// file.
        /// </summary>
        public string LoadConfiguration()
        {
            if (!File.Exists(State.ExecutionPath + "/Config.json"))
                return null;

            var config = File.ReadAllText(State.ExecutionPath + "/Config.json");
            return config;
        }
    }
}
