using System;

namespace Net.Tortevik.Destination.Core
{
    /// <summary>
    /// An error of a destination with its numeric code. CanAttempt tells the retry loops whether
    /// trying the same action again may help.
    /// </summary>
    public class DestinationException : Exception
    {
        public DestinationException(int code, string message)
            : this(code, message, null)
        {
        }

        public DestinationException(int code, string message, Exception innerException)
            : this(code, message, innerException, true)
        {
        }

        public DestinationException(int code, string message, Exception innerException, bool canAttempt)
            : base(message, innerException)
        {
            Code = code;
            CanAttempt = canAttempt;
        }

        public int Code { get; private set; }

        public bool CanAttempt { get; private set; }
    }
}
