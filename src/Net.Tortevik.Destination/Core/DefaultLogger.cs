/*
 * Filters log records by a minimum severity and passes the ones that get through to subscribers of
 * OnLog, doing nothing when there are none. The Debug, Info, Warning and Error helpers wrap a
 * message in a DefaultLogRecord of that severity. The exception overloads first turn the exception
 * into full text through ExceptionTool, then go through LogWarning or LogError, so the same
 * threshold applies to them.
 */
using System;
using Net.Tortevik.Destination.Utils;

namespace Net.Tortevik.Destination.Core
{
    public class DefaultLogger : ILogger
    {
        public void Log(ILogRecord record)
        {
            // Severities are compared in enum order: a record gets through when its severity is at
            // least Level. Each helper applies the same rule to its own fixed severity.
            if (record.Severity < Level)
            {
                return;
            }

            // With no subscriber the event arguments are never built.
            if (OnLog == null)
            {
                return;
            }

            RaiseOnLog(new LogRecordEventArgs(record));
        }

        public void LogDebug(string message)
        {
            if (Level > Severity.Debug)
            {
                return;
            }

            if (OnLog == null)
            {
                return;
            }

            RaiseOnLog(new LogRecordEventArgs(new DefaultLogRecord(Severity.Debug, message)));
        }
        
        public void LogInfo(string message)
        {
            if (Level > Severity.Info)
            {
                return;
            }

            if (OnLog == null)
            {
                return;
            }

            RaiseOnLog(new LogRecordEventArgs(new DefaultLogRecord(Severity.Info, message)));
        }

        public void LogWarning(string message)
        {
            if (Level > Severity.Warning)
            {
                return;
            }

            if (OnLog == null)
            {
                return;
            }

            RaiseOnLog(new LogRecordEventArgs(new DefaultLogRecord(Severity.Warning, message)));
        }

        public void LogWarning(Exception exception)
        {
            var message = GetExceptionFullText(exception);
            LogWarning(message);
        }

        public void LogWarning(string message, Exception exception)
        {
            // Produces text of the form "message > full exception text", which then goes through
            // the warning threshold.
            var messageText = string.Format(
                "{0} > {1}", message, GetExceptionFullText(exception));
            LogWarning(messageText);
        }

        public void LogError(string message)
        {
            if (Level > Severity.Error)
            {
                return;
            }

            if (OnLog == null)
            {
                return;
            }

            RaiseOnLog(new LogRecordEventArgs(new DefaultLogRecord(Severity.Error, message)));
        }

        public void LogError(Exception exception)
        {
            LogException(exception);
        }

        public void LogException(Exception exception)
        {
            LogError(GetExceptionFullText(exception));
        }

        private string GetExceptionFullText(Exception exception)
        {
            return ExceptionTool.GetFullMessage(exception);
        }

        public Severity Level { get; set; }

        public event EventHandler<LogRecordEventArgs> OnLog;

        protected void RaiseOnLog(LogRecordEventArgs e)
        {
            // The handler is copied to a local first, so a subscriber removed on another thread
            // between the check and the call cannot leave a null delegate to invoke.
            EventHandler<LogRecordEventArgs> handler = OnLog;
            if (handler != null)
            {
                handler(this, e);
            }
        }
    }
}
