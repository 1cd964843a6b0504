using System;
using System.IO;
using System.Threading;
using PribeTo.LPFR.Api.Contracts;

namespace PribeTo.LPFR.Api.BackgroundTasks
{
    /// <summary>
    /// At its start and every period copies the log into the backup folder under a dated name
    /// and deletes the archived logs older than the log time limit.
    /// </summary>
    public sealed class MaintenanceService : IDisposable
    {
        private static readonly TimeSpan Period = TimeSpan.FromDays(1);
        private const string ArchivePattern = "PribeTo.LPFR.*.log";
        private readonly IAppState _state;
        private readonly ILogger _logger;
        private Timer _timer;

        public MaintenanceService(IAppState state, ILogger logger)
        {
            _state = state ?? throw new ArgumentNullException(nameof(state));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public void StartRecurringTask()
        {
            _timer?.Dispose();
            _timer = new Timer(_ => Maintain(), null, TimeSpan.Zero, Period);
        }

        // the container disposes it with the host: no tick after the LPFR stops
        public void Dispose()
        {
            _timer?.Dispose();
        }

        private void Maintain()
        {
            try
            {
                var settings = _state.SettingsJson;
                Directory.CreateDirectory(settings.BackupLogLocation);
                File.WriteAllText(Path.Combine(settings.BackupLogLocation, $"PribeTo.LPFR.{DateTime.Now:yyyy-MM-dd}.log"), _logger.GetLog());

                foreach (var archived in Directory.GetFiles(settings.BackupLogLocation, ArchivePattern))
                {
                    if (File.GetLastWriteTime(archived) < DateTime.Now.AddDays(-settings.LogTimeLimit))
                        File.Delete(archived);
                }
            }
            catch (Exception e)
            {
                _logger.Write(Log.Error("MaintenanceService", "Log backup failed", e.Message));
            }
        }
    }
}
