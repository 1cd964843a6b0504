using System;
using System.IO;
using PribeTo.LPFR.Api.Contracts;

namespace PribeTo.LPFR.Api.BackgroundTasks
{
    /// <summary>
    /// At its start and every period copies the log into the backup folder under a dated name
    /// and deletes the archived logs older than the log time limit.
    /// </summary>
    public sealed class MaintenanceService : RecurringTask
    {
        /// <summary>
        /// Daily. The base class also runs it once at start.
        /// </summary>
        private static readonly TimeSpan Period = TimeSpan.FromDays(1);
        private const string ArchivePattern = "PribeTo.LPFR.*.log";
        private readonly IAppState _state;

        public MaintenanceService(IAppState state, ILogger logger) : base(Period, logger)
        {
            _state = state ?? throw new ArgumentNullException(nameof(state));
        }

        protected override void Run()
        {
            var settings = _state.SettingsJson;
            // This does nothing if the folder already exists.
            Directory.CreateDirectory(settings.BackupLogLocation);
            // One file per day. A second run on the same day overwrites that day's copy.
            File.WriteAllText(Path.Combine(settings.BackupLogLocation, $"PribeTo.LPFR.{DateTime.Now:yyyy-MM-dd}.log"), Logger.GetLog());

            foreach (var archived in Directory.GetFiles(settings.BackupLogLocation, ArchivePattern))
            {
                // LogTimeLimit is in days, e.g. 30 deletes archives last written more than 30 days
                // ago. Age comes from the write time, not the date in the name. Today's copy was
                // just written, so it stays.
                if (File.GetLastWriteTime(archived) < DateTime.Now.AddDays(-settings.LogTimeLimit))
                    File.Delete(archived);
            }
        }
    }
}
