/*
 * Writes log entries as single text lines appended to a file under the application's execution
 * path, and reads that file back whole. A Log's fields can be set only through its Info, Debug and
 * Error factories, which stamp the local time and the level. FileLogger turns each entry into a
 * pipe-separated line through ToString.
 */
using System;
using System.IO;

namespace PribeTo.LPFR.Api.Contracts
{
    public sealed class FileLogger : ILogger
    {
        private IAppState AppState { get; }

        public FileLogger(IAppState appState)
        {
            AppState = appState;
        }

        public void Write(Log log)
        {
            // Any exception from opening or appending is swallowed, so a failed write is lost and
            // never reaches the caller.
            try
            {
                string path = AppState.ExecutionPath + "/PribeTo.LPFR.log";

                // File.AppendText creates the file when it is absent, and disposing the writer
                // after each line flushes it and releases it between calls.
                using (StreamWriter sw = File.AppendText(path))
                {
                    sw.WriteLine(log.ToString());
                }
            }
            catch (Exception)
            {
                // ignored
            }
        }

        public string GetLog()
        {
            string path = AppState.ExecutionPath + "/PribeTo.LPFR.log";
            // Unlike Write, nothing is caught here, so a missing file or directory throws to the
            // caller.
            return File.ReadAllText(path);
        }
    }

    public sealed class Log
    {
        private DateTime Occured { get; set; }
        private LogType LogType { get; set; }
        private string ClassMethod { get; set; }
        private string Message { get; set; }
        private string Params { get; set; }

        public override string ToString()
        {
            // Produces a line shaped like "dd.MM.yyyy HH:mm:ss | Error | InvoicesController |
            // Invoice generation failed. | message". A null part is concatenated as empty text.
            return Occured.ToString("dd.MM.yyyy HH:mm:ss")
                   + " | " + LogType.ToString()
                   + " | " + ClassMethod
                   + " | " + Message
                   + " | " + Params;
        }

        /// <summary>
        /// Info is the only factory whose param defaults to an empty string.
        /// </summary>
        public static Log Info(string classMethod, string message, string param = "")
        {
            return new Log()
            {
                Occured = DateTime.Now,
                LogType = LogType.Info,
                Message = message,
                ClassMethod = classMethod,
                Params = param
            };
        }

        public static Log Debug(string classMethod, string message, string param)
        {
            return new Log()
            {
                Occured = DateTime.Now,
                LogType = LogType.Debug,
                Message = message,
                ClassMethod = classMethod,
                Params = param
            };
        }

        public static Log Error(string classMethod, string message, string param)
        {
            return new Log()
            {
                Occured = DateTime.Now,
                LogType = LogType.Error,
                Message = message,
                ClassMethod = classMethod,
                Params = param
            };
        }
    }
}
