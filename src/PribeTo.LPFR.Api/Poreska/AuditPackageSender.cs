/*
 * Sends stored audit packages to the server inside a single card-reader audit session per call.
 * SendData runs only after the PIN is verified and considers records created within the last five
 * days. It resumes packages already marked Sending if any exist. Otherwise it marks Error and
 * Created packages as Sending and hands each to ApplyChange before submitting them. Audit submits
 * each package in turn, and for verified ones executes the returned commands and requests a proof.
 * It deletes the stored package when the proof succeeds and stops at the first proof that fails.
 * _arp keeps the last session payload so the public EndAudit can close the session.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using PribeTo.LPFR.Api.Contracts;
using PribeTo.LPFR.FiscalDomain.Audit;
using Newtonsoft.Json;

namespace PribeTo.LPFR.Api.Poreska
{
    public sealed class AuditPackageSender
    {
        private readonly IAudit _audit;
        private readonly IAuditStorage _auditStorage;
        private readonly ILogger _logger;
        /// <summary>
        /// Holds the payload from the most recent StartAudit. The public EndAudit does nothing
        /// until Audit has run at least once.
        /// </summary>
        private string _arp;
        private IAppState State { get; }

        public AuditPackageSender(IAuditStorage auditStorage, IAudit audit, IAppState state, ILogger logger)
        {
            State = state;
            _auditStorage = auditStorage ?? throw new ArgumentNullException(nameof(auditStorage));
            _audit = audit ?? throw new ArgumentNullException(nameof(audit));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public async void SendData()
        {
            try
            {
                if (!State.PinVerified)
                {
                    return;
                }
                _logger.Write(Log.Info("AuditSender-SendData", "###############Start###############", ""));
                var allData = _auditStorage.GetAll();
                var now = DateTime.UtcNow;
                // Records older than the cutoff are ignored, not deleted. If now is the 10th at
                // 12:00 UTC, the cutoff is the 5th at 12:00 UTC, and a package created on the 4th
                // is skipped.
                var fiveDaysLimit = now.AddDays(-5);
                var validData = allData.Where(x => x.Created >= fiveDaysLimit).ToList();
                if (!validData.Any()) return;
                // When any package is already Sending, only those are sent on this call. Error and
                // Created packages wait for a call that finds no Sending ones.
                if (validData.Any(x => x.PackageStatus == PackageStatus.Sending))
                {
                    var data = validData.Where(x => x.PackageStatus == PackageStatus.Sending).ToList();
                    _logger.Write(Log.Info("AuditSender-SendData", $"Sending {data.Count} 'Sending' packages", ""));
                    await Audit(data);
                    return;
                }
                // Error packages come first in the combined list, followed by Created ones, so
                // retries are submitted before new packages.
                var responseStatusIsError = validData.Where(x => x.PackageStatus == PackageStatus.Error).ToList();
                var errorPackageCount = responseStatusIsError.Count;
                var createdPackages = validData.Where(x => x.PackageStatus == PackageStatus.Created).ToList();
                responseStatusIsError.AddRange(createdPackages);
                var both = responseStatusIsError;
                if (both.Count == 0)
                    return;
                _logger.Write(Log.Info("AuditSender-SendData", $"Sending {createdPackages.Count} 'Created' and {errorPackageCount} 'Error' packages", ""));
                // The records are marked Sending in memory, and each is passed to ApplyChange
                // before anything is submitted. A later call can then pick them up through the
                // Sending branch above.
                both.ForEach(x =>
                {
                    x.PackageStatus = PackageStatus.Sending;
                    x.StatusChanged = DateTime.Now;
                });
                foreach (var data in both)
                {
                    _auditStorage.ApplyChange(data.AuditData.Result.InvoiceNumber, data.AuditPackage);
                }

                await Audit(both);
                _logger.Write(Log.Info("AuditSender-SendData", "###############End###############", ""));
            }
            catch (Exception e)
            {
                _logger.Write(Log.Error("AuditSender-SendData", "=Exception=", e.Message));
                _logger.Write(Log.Error("AuditSender-SendData", "=Stack trace=", e.StackTrace));
                _logger.Write(Log.Error("AuditSender-SendData", "=Inner exception=", e.InnerException?.Message));
            }
        }

        /// <summary>
        /// Starts one session, submits every package in order, then calls EndAudit once after the
        /// loop, including after a break. If an exception escapes, that EndAudit is skipped and the
        /// session stays open until the public EndAudit is called.
        /// </summary>
        private async Task Audit(System.Collections.Generic.List<AuditDataStorage> both)
        {
            _arp = _audit.StartAudit();
            _logger.Write(Log.Debug("AuditSender-Audit", "Create Proof Request", "ARP(20): " + _arp.Substring(0,20)));
            foreach (var pck in both)
            {
                _logger.Write(Log.Debug("AuditSender-Audit", "Submit audit package for " + pck.AuditData.Result.InvoiceNumber, "Key(20): " + pck.AuditPackage.Key.Substring(0, 20)));
                var auditResponse = await _audit.Submit(pck.AuditPackage);
                // A package that is not verified stays stored with status Sending, so a later
                // SendData submits it again.
                if (auditResponse.AuditDataStatus == AuditDataStatus.InvoiceVerified)
                {
                    // ExecuteCommands is async void, so it is not awaited here. The proof request
                    // below can run while the commands are still being processed.
                    _audit.ExecuteCommands(auditResponse);
                    var proofRequest = _audit.CreateProofRequest(_arp);
                    var proofResult = _audit.AuditProof(proofRequest);
                    if (!proofResult)
                    {
                        _logger.Write(Log.Debug("AuditSender-ProofRequestResponse", "Audit proof response:", $"Result: false"));
                        // Stops processing the remaining packages, which stay marked Sending for a
                        // later call.
                        break;
                    }
                    else
                    {
                        // Removes both the stored record and the JSON file written by
                        // CreateAuditPackage, then records this invoice number and the time in app
                        // state.
                        _auditStorage.DeletePackage(pck.AuditData.Result.InvoiceNumber);
                        File.Delete($"{State.SettingsJson.StorageRootFolder}/{State.CertificateDetails.UniqueIdentifier}/{pck.AuditData.Result.InvoiceNumber}.json");
                        State.LastInvoiceNumber = pck.AuditData.Result.InvoiceNumber;
                        State.LastSentPackage = DateTime.Now;
                        _logger.Write(Log.Debug("AuditSender-Audit", "LastInvoiceNumber: " + pck.AuditData.Result.InvoiceNumber, $"Set at: {State.LastSentPackage}"));
                        _logger.Write(Log.Debug("AuditSender-PackageApproved", "Approved", $"Invoice sent: " + pck.AuditData.Result.InvoiceNumber));
                    }
                }
            }
            var result = _audit.EndAudit(_arp, out var status);
            _logger.Write(Log.Debug("AuditSender-EndAudit", $"Result : {result}", $"Status: {status}"));
        }

        public void EndAudit()
        {
            // _arp is never cleared, so this closes the session of the last StartAudit even if
            // Audit has already ended it.
            if (string.IsNullOrEmpty(_arp)) return;
            var result = _audit.EndAudit(_arp, out var status);
            _logger.Write(Log.Debug("AuditSender-EndAudit", $"Result : {result}", $"Status: {status}"));
        }
    }
}
