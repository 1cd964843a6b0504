/*
 * Log sink that takes entries one at a time and returns the whole log as text.
 */
namespace PribeTo.LPFR.Api.Contracts
{
    public interface ILogger
    {
        void Write(Log log);
        string GetLog();
    }

    public enum LogType
    {
        Info,
        Debug,
        Error
    }
}
