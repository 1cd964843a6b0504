/*
 * Starts the LPFR's two recurring background services inside the shared host and checks their
 * effects on files and on the SDC clock. Each test prepares the host's state first, then starts a
 * service and polls with LpfrHost.Eventually, because the work runs on the service's own schedule.
 */
using System;
using System.IO;
using PribeTo.LPFR.Api.BackgroundTasks;
using Xunit;

namespace PribeTo.LPFR.Tests.Api
{
    public class BackgroundTests : IClassFixture<LpfrHost>
    {
        private readonly LpfrHost _host;

        public BackgroundTests(LpfrHost host)
        {
            _host = host;
        }

        [Fact]
        public void MaintenanceService_ArchivesTheLogAndDeletesOldArchives()
        {
            var archive = _host.Storage + "arhiva/";
            Directory.CreateDirectory(archive);
            _host.State.SettingsJson.BackupLogLocation = archive;
            // The names carry dates, but the test ages the files by write time: eight days back
            // for the archive expected to go, six for the one expected to stay.
            var old = archive + "PribeTo.LPFR.2026-11-01.log";
            var recent = archive + "PribeTo.LPFR.2026-12-01.log";
            File.WriteAllText(old, "old");
            File.WriteAllText(recent, "recent");
            File.SetLastWriteTime(old, DateTime.Now.AddDays(-8));
            File.SetLastWriteTime(recent, DateTime.Now.AddDays(-6));

            _host.Get<MaintenanceService>().StartRecurringTask();

            var today = archive + $"PribeTo.LPFR.{DateTime.Now:yyyy-MM-dd}.log";
            // Eventually returns its last read, so false means the old archive vanished within ten
            // seconds.
            Assert.False(LpfrHost.Eventually(() => File.Exists(old), exists => !exists));
            // Today's archive is expected to hold the running log, including its startup line.
            Assert.Contains("LPFR started with version", File.ReadAllText(today));
            Assert.True(File.Exists(recent));
        }

        [Fact]
        public void TimeZoneShiftService_MovesTheSdcTimeWithTheMachinesUtcOffset()
        {
            var before = _host.State.SdcDateTime;
            var offset = TimeZoneInfo.Local.GetUtcOffset(DateTime.Now);
            var zone = Environment.GetEnvironmentVariable("TZ");
            try
            {
                // Picks a zone whose offset differs from the current one: Tokyo, unless the
                // machine already sits at UTC+9.
                Environment.SetEnvironmentVariable("TZ", offset == TimeSpan.FromHours(9) ? "America/New_York" : "Asia/Tokyo");
                // Drops the cached local zone so TimeZoneInfo.Local reads TZ again.
                TimeZoneInfo.ClearCachedData();
                // A machine at UTC+1 switched to Tokyo gives +8 hours, the shift the SDC time is
                // expected to take.
                var change = TimeZoneInfo.Local.GetUtcOffset(DateTime.Now) - offset;

                _host.Get<TimeZoneShiftService>().StartRecurringTask();

                // The one-minute margin absorbs the SDC clock running on while the service reacts.
                var moved = LpfrHost.Eventually(() => _host.State.SdcDateTime - before, m => (m - change).Duration() < TimeSpan.FromMinutes(1));
                Assert.InRange(moved, change - TimeSpan.FromMinutes(1), change + TimeSpan.FromMinutes(1));
            }
            finally
            {
                // Restores the zone and clears the cache again so later tests see the real local
                // offset.
                Environment.SetEnvironmentVariable("TZ", zone);
                TimeZoneInfo.ClearCachedData();
            }
        }
    }
}
