using System;

namespace Net.Tortevik.Destination.Core
{
    /// <summary>
    /// Contains data for events that carry a destination-related exception.
    /// </summary>
    public class DestinationExceptionEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DestinationExceptionEventArgs"/> class.
        /// </summary>
        /// <param name="exception">The exception.</param>
        public DestinationExceptionEventArgs(DestinationException exception)
        {
            // The exception is stored as given; the failure handler in DestinationTestBase walks
            // its inner exceptions to build a message.
            Exception = exception;
        }

        /// <summary>
        /// Gets the exception.
        /// </summary>
        public DestinationException Exception
        {
            get; 
            private set;
        }
    }
}
