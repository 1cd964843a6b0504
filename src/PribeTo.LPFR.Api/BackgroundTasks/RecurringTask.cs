/*
 * Base for periodic background work. A subclass supplies Run, and StartRecurringTask schedules it
 * right away and then once per period on a thread-pool timer.
 */
using System;
using System.Threading;
using PribeTo.LPFR.Api.Contracts;

namespace PribeTo.LPFR.Api.BackgroundTasks
{
    /// <summary>Runs its work at its start and then every period, logging what fails, until the host disposes it.</summary>
    public abstract class RecurringTask : IDisposable
    {
        private readonly TimeSpan _period;
        private Timer _timer;

        protected RecurringTask(TimeSpan period, ILogger logger)
        {
            _period = period;
            Logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        protected ILogger Logger { get; }

        public void StartRecurringTask()
        {
            // The old timer is disposed first, so calling start again restarts the schedule
            // instead of adding a second timer.
            _timer?.Dispose();
            _timer = new Timer(_ => Tick(), null, TimeSpan.Zero, _period);
        }

        public void Dispose()
        {
            _timer?.Dispose();
        }

        protected abstract void Run();

        private void Tick()
        {
            try
            {
                Run();
            }
            catch (Exception e)
            {
                // The failure is logged under the subclass name with its message only, and the
                // timer keeps ticking.
                Logger.Write(Log.Error(GetType().Name, "Run failed", e.Message));
            }
        }
    }
}
