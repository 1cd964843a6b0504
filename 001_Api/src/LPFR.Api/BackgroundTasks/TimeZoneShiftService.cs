using System;
using System.Threading;
using PribeTo.LPFR.Api.Contracts;

namespace PribeTo.LPFR.Api.BackgroundTasks
{
    /// <summary>A task that a runtime service runs on every tick.</summary>
    public interface IRuntimeServiceActivator
    {
        void Run();
    }

    /// <summary>Moves the SDC time by the change when the machine's UTC offset changes (summer and winter time).</summary>
    public sealed class TimeZoneShift : IRuntimeServiceActivator
    {
        private readonly IAppState _state;
        private TimeSpan _offset = TimeZoneInfo.Local.GetUtcOffset(DateTime.Now);

        public TimeZoneShift(IAppState state)
        {
            _state = state ?? throw new ArgumentNullException(nameof(state));
        }

        public void Run()
        {
            var offset = TimeZoneInfo.Local.GetUtcOffset(DateTime.Now);
            if (offset == _offset)
                return;

            _state.SdcDateTime = _state.SdcDateTime.Add(offset - _offset);
            _offset = offset;
        }
    }

    /// <summary>Runs the registered <see cref="IRuntimeServiceActivator"/> at its start and every period.</summary>
    public sealed class TimeZoneShiftService : IDisposable
    {
        private static readonly TimeSpan Period = TimeSpan.FromMinutes(1);
        private readonly IRuntimeServiceActivator _activator;
        private readonly ILogger _logger;
        private Timer _timer;

        public TimeZoneShiftService(IRuntimeServiceActivator activator, ILogger logger)
        {
            _activator = activator ?? throw new ArgumentNullException(nameof(activator));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public void StartRecurringTask()
        {
            _timer?.Dispose();
            _timer = new Timer(_ => Run(), null, TimeSpan.Zero, Period);
        }

        // the container disposes it with the host: no tick after the LPFR stops
        public void Dispose()
        {
            _timer?.Dispose();
        }

        private void Run()
        {
            try
            {
                _activator.Run();
            }
            catch (Exception e)
            {
                _logger.Write(Log.Error("TimeZoneShiftService", "Time zone shift failed", e.Message));
            }
        }
    }
}
