using System;

namespace Net.Tortevik.Destination.Core
{
    /// <summary>
    /// Represents arguments describing the event of adding a log record.
    /// </summary>
    public class LogRecordEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LogRecordEventArgs"/> class.
        /// </summary>
        /// <param name="record">The log record.</param>
        public LogRecordEventArgs(ILogRecord record)
        {
            // The record is stored as given; null is not rejected.
            Record = record;
        }

        /// <summary>
        /// Gets the log record.
        /// </summary>
        public ILogRecord Record
        {
            get; 
            private set;
        }
    }
}
