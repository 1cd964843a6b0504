using System;
using System.Threading;
using PribeTo.LPFR.Api.Contracts;
using PribeTo.LPFR.Api.Poreska;

namespace PribeTo.LPFR.Api.BackgroundTasks
{
    /// <summary>
    /// Sends the audit packages every period; a fiscalisation stops it (ending an open audit) and starts it again.
    /// The registered semaphore keeps a tick and a stop apart.
    /// </summary>
    public sealed class AuditService : IDisposable
    {
        /// <summary>
        /// The audit tick runs every 15 seconds, starting one period after creation.
        /// </summary>
        private static readonly TimeSpan Period = TimeSpan.FromSeconds(15);
        private readonly AuditPackageSender _sender;
        private readonly SemaphoreSlim _semaphore;
        private Timer _timer;
        /// <summary>
        /// Volatile, because the timer thread reads it while other threads set it.
        /// </summary>
        private volatile bool _stopped;

        public AuditService(IAuditStorage auditStorage, IAudit audit, IAppState state, ILogger logger, SemaphoreSlim semaphore)
        {
            _sender = new AuditPackageSender(auditStorage, audit, state, logger);
            _semaphore = semaphore ?? throw new ArgumentNullException(nameof(semaphore));
        }

        public void StartRecurringTask()
        {
            _stopped = false;
            // The timer is created only once. A restart only clears the flag, and ticks keep their
            // original schedule.
            if (_timer == null)
                _timer = new Timer(_ => Tick(), null, Period, Period);
        }

        // the container disposes it with the host: no tick after the LPFR stops
        public void Dispose()
        {
            _timer?.Dispose();
        }

        public void StopRecurringTask()
        {
            // Blocks until a running tick finishes, so EndAudit never overlaps SendData.
            _semaphore.Wait();
            try
            {
                _stopped = true;
                _sender.EndAudit();
            }
            finally
            {
                _semaphore.Release();
            }
        }

        private void Tick()
        {
            // Wait(0) skips a tick while a stop, or an earlier tick, holds the semaphore, instead
            // of queuing it.
            if (!_semaphore.Wait(0))
                return;
            try
            {
                // After a stop, ticks still fire but send nothing until StartRecurringTask runs
                // again.
                if (!_stopped)
                    _sender.SendData();
            }
            finally
            {
                _semaphore.Release();
            }
        }
    }
}
