/*
 * Builds audit packages for invoice data, stores them and drives the card reader's audit session
 * and the server exchange around them. CreateAuditPackage asks the helper for a package, writes it
 * as a JSON file and inserts a Created record in the background. StartAudit returns a Base64
 * payload from the card, which CreateProofRequest and EndAudit later take back. Submit sends a
 * package, and ExecuteCommands runs the returned commands on the card, applies any configuration
 * command, reports the results through Notify and stores what Notify returns. _invoiceNumber is
 * shared between CreateAuditPackage and the background save's error log.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using PribeTo.LPFR.Api.Contracts;
using PribeTo.LPFR.Api.Model.Configuration;
using PribeTo.LPFR.FiscalDomain.Audit;
using PribeTo.SmartCardReader.Interfaces;
using Newtonsoft.Json;

namespace PribeTo.LPFR.Api.Poreska
{
    public class Audit : IAudit
    {
        private readonly ITaxCoreApi _api;
        private readonly ICardReaderService _cardReaderService;
        private readonly ISmartCardHelper _helper;
        private readonly ILogger _logger;
        private readonly IStorage _storage;
        private readonly IAuditStorage _auditStorage;
        /// <summary>
        /// Overwritten by every CreateAuditPackage call and read later by the background save's
        /// failure log, so that log reports whatever number is current when it runs.
        /// </summary>
        private string _invoiceNumber;
        private IAppState State { get; }

        public Audit(IStorage storage, IAuditStorage auditStorage, ISmartCardHelper helper, ICardReaderService cardReaderService, ITaxCoreApi api,  IAppState state, ILogger logger)
        {
            State = state;
            _storage = storage ?? throw new ArgumentNullException(nameof(storage));
            _auditStorage = auditStorage ?? throw new ArgumentNullException(nameof(auditStorage));
            _helper = helper;
            _cardReaderService = cardReaderService ?? throw new ArgumentNullException(nameof(cardReaderService));
            _api = api ?? throw new ArgumentNullException(nameof(api));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// Returns the package as soon as the file is written; the database insert may still be
        /// running, so callers cannot assume the stored record exists yet.
        /// </summary>
        public AuditPackage CreateAuditPackage(AuditData auditData, string invoiceRequestRequestId)
        {
            _invoiceNumber = auditData.Result.InvoiceNumber;
            _logger.Write(Log.Info("Audit-CreateAuditPackage", "Start", _invoiceNumber ?? ""));
            var package = _helper.CreatePackage(auditData);
            SaveAuditPackageToDb(auditData, invoiceRequestRequestId, package);
            // The file path is StorageRootFolder/UniqueIdentifier/InvoiceNumber.json, for example
            // root/ABC/INV-1.json. AuditPackageSender deletes this file once a proof for the
            // invoice succeeds.
            File.WriteAllText($"{State.SettingsJson.StorageRootFolder}/{State.CertificateDetails.UniqueIdentifier}/{_invoiceNumber}.json", JsonConvert.SerializeObject(package));
            _logger.Write(Log.Info("Audit-CreateAuditPackage", "Package created", _invoiceNumber ?? ""));
            return package;
        }

        private void SaveAuditPackageToDb(AuditData auditData, string invoiceRequestRequestId, AuditPackage package)
        {
            // Fire-and-forget: nothing awaits this task, and a failure is only logged at debug
            // level, so the JSON file can exist with no matching stored record. The Created status
            // is what AuditPackageSender selects for sending.
            Task.Run(() =>
            {
                try
                {
                    _auditStorage.CreatePackage(new AuditDataStorage()
                    {
                        AuditData = auditData,
                        RequestId = invoiceRequestRequestId,
                        AuditPackage = package,
                        PackageStatus = PackageStatus.Created,
                        Created = DateTime.Now,
                        StatusChanged = DateTime.Now
                    });
                }
                catch (Exception)
                {
                    _logger.Write(Log.Debug("Audit-CreateAuditPackage", "Save audit package to DB failed for invoice", _invoiceNumber ?? ""));
                }
            });
        }

        public string StartAudit()
        {
            _logger.Write(Log.Info("Audit-StartAudit", "", ""));
            var arp = _cardReaderService.StartAudit();
            // Base64 turns the card's bytes into a string that can be kept in fields and logs;
            // EndAudit decodes it back to the same bytes.
            return Convert.ToBase64String(arp);
        }

        public AuditProofRequest CreateProofRequest(string arp)
        {
            _logger.Write(Log.Info("Audit-CreateProofRequest", "", ""));
            var amountStatus = _cardReaderService.GetAmountStatus();
            // The amount status holds the sum in its first 7 bytes and the limit in everything
            // after them: with 14 bytes, bytes 0-6 give the sum and bytes 7-13 give the limit.
            var sum = Utils.ByteUtil.From7Bytes(amountStatus.Take(7).ToArray());
            var limit = Utils.ByteUtil.From7Bytes(amountStatus.Skip(7).ToArray());
            var request = new AuditProofRequest()
            {
                AuditRequestPayload = arp,
                Sum = sum,
                Limit = limit
            };
            _logger.Write(Log.Info("Audit-CreateProofRequest", "Request created", $"ARP:{arp.Substring(0,10)}, Sum:{sum}, Limit:{limit}"));
            return  request;
        }

        public bool AuditProof(AuditProofRequest request)
        {
            // Blocks on the async API call; a failure surfaces as an AggregateException from
            // .Result.
            return _api.AuditProof(request).Result;
        }

        public async Task<AuditResponseModel> Submit(AuditPackage package)
        {
            _logger.Write(Log.Info("Audit-Submit package", "Start", ""));
            return await _api.Audit(package);
        }
        /// <summary>
        /// Being async void, the caller cannot await this method and keeps running while it works.
        /// Every exception is caught and logged here.
        /// </summary>
        public async void ExecuteCommands(AuditResponseModel response)
        {
            try
            {
                _logger.Write(Log.Info("Audit-ExecuteCommands", "Start", ""));
                var results = Execute(response.Commands);
                _logger.Write(Log.Debug("Audit-ExecuteCommands", "Results", JsonConvert.SerializeObject(results)));
                UpdateConfiguration(response);
                var resultsToSave = await _api.Notify(results);
                // Keeps the commands whose CommandId appears in what Notify returned. With
                // commands A, B and C, where Notify returns a result for B, only B is saved along
                // with the returned results.
                List<Command> notSaved = response.Commands.Where(c => resultsToSave.Select(x => x.CommandId).Contains(c.CommandId)).ToList();
                if(notSaved.Count > 0)
                {
                    _logger.Write(Log.Info("Audit-ExecuteCommands", "Not executed commands", JsonConvert.SerializeObject(notSaved) ?? ""));
                    _storage.SaveCommands(notSaved);
                    _storage.SaveResults(resultsToSave);
                }
                _logger.Write(Log.Info("Audit-ExecuteCommands", "End", ""));
            }
            catch (Exception e)
            {
                _logger.Write(Log.Error("Audit-ExecuteCommands", "Message: " + e.Message, "Stack trace: " + e.StackTrace));
            }
        }

        private void UpdateConfiguration(AuditResponseModel response)
        {
            // Only the first SetTaxCoreConfiguration command is applied. The raw payload is stored
            // and the deserialized copy is set into state.
            var confCommand = response.Commands.FirstOrDefault(x => x.Type == CommandsType.SetTaxCoreConfiguration);
            if (confCommand == null) return;
            _logger.Write(Log.Info("Audit", "Update configuration", ""));
            var cfg = JsonConvert.DeserializeObject<TaxCoreCfg>(confCommand.Payload);
            _storage.SaveConfiguration(confCommand.Payload);
            State.SetConfiguration(cfg);
        }

        public bool EndAudit(string arp, out int sWord)
        {
            // Takes the Base64 string produced by StartAudit and hands the card's status word back
            // to the caller.
            var result = _cardReaderService.EndAudit(Convert.FromBase64String(arp), out var statusWord);
            sWord = statusWord;
            return result;
        }

        public Task<List<Command>> GetCommands()
        {
            return _api.GetPendingCommands();
        }

        private List<CommandsStatusResult> Execute(List<Command> commands)
        {
            return _cardReaderService.ProcessingCommand(commands);
        }
    }
}
