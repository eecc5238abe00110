/*
 * Holds one log entry's time, severity and message, set only by a constructor because the setters
 * are private; the two-argument constructor stamps the entry with the local current time from
 * DateTime.Now.
 */
namespace Net.Tortevik.Destination.Core
{
    using System;

    internal class DefaultLogRecord : ILogRecord
    {
        public DefaultLogRecord(DateTime timeStamp, Severity severity, string message)
        {
            TimeStamp = timeStamp;
            Severity = severity;
            Message = message;
        }

        public DefaultLogRecord(Severity severity, string message)
            : this(DateTime.Now, severity, message)
        {
        }

        public DateTime TimeStamp
        {
            get;
            private set;
        }

        public Severity Severity
        {
            get;
            private set;
        }

        public string Message
        {
            get;
            private set;
        }
    }
}
