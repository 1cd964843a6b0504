using System;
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
        /// <summary>
        /// The baseline offset is taken at construction, so a change before this point is never
        /// applied.
        /// </summary>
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

            // E.g. an offset change from +1h to +2h adds one hour to SdcDateTime, and the change
            // back subtracts one hour.
            _state.SdcDateTime = _state.SdcDateTime.Add(offset - _offset);
            // The baseline is updated so each change is applied only once.
            _offset = offset;
        }
    }

    /// <summary>Runs the registered <see cref="IRuntimeServiceActivator"/> at its start and every period.</summary>
    public sealed class TimeZoneShiftService : RecurringTask
    {
        /// <summary>
        /// An offset change is picked up within a minute.
        /// </summary>
        private static readonly TimeSpan Period = TimeSpan.FromMinutes(1);
        private readonly IRuntimeServiceActivator _activator;

        public TimeZoneShiftService(IRuntimeServiceActivator activator, ILogger logger) : base(Period, logger)
        {
            _activator = activator ?? throw new ArgumentNullException(nameof(activator));
        }

        protected override void Run()
        {
            _activator.Run();
        }
    }
}
