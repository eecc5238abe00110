using System;

namespace Net.Tortevik.Destination.Core
{
	/// <summary>
	/// A class that contains a destination and an exception.
	/// </summary>
	public class DestinationResult
	{
        /// <summary>
        /// Result state.
        /// </summary>
		public enum State
		{
			/// <summary>
			/// Order is Success, Warning, Failed; the constructor without a state defaults to
			/// Failed when an exception is given.
			/// </summary>
			Success,
			Warning,
			Failed,
		}

        /// <summary>
        /// Inits a new instance of the <see cref="DestinationResult"/> class.
        /// </summary>
        /// <param name="destination">The destination object.</param>
        /// <param name="dataText">Destination file path.</param>
        /// <param name="exception">The exception that destination threw while validating.</param>
		public DestinationResult(IBackupDestination destination, string dataText, Exception exception)
		{
			// Passing an exception always marks the result as failed, even a null one.
			Result = State.Failed;
			Destination = destination;
            DataText = dataText;
			Exception = exception;
		}

        /// <summary>
        /// Inits a new instance of the <see cref="DestinationResult"/> class.
        /// </summary>
        /// <param name="destination">The destination object.</param>
        /// <param name="dataText">Destination file path.</param>
        public DestinationResult(IBackupDestination destination, string dataText)
		{
			// With no exception the result is always Success.
			Result = State.Success;
			Destination = destination;
            DataText = dataText;
			Exception = null;
		}

        /// <summary>
        /// Inits a new instance of the <see cref="DestinationResult"/> class.
        /// </summary>
        /// <param name="destination">The destination object.</param>
        /// <param name="dataText">Destination file path.</param>
        /// <param name="state">The destination result state.</param>
        /// <param name="exception">The exception that destination threw while validating.</param>
        public DestinationResult(IBackupDestination destination, string dataText, State state, Exception exception)
        {
            // Lets a caller pair any state with an exception, e.g. a warning that still carries
            // one.
            Result = state;
            Destination = destination;
            DataText = dataText;
            Exception = exception;
        }

		/// <summary>
		/// Destination validation result.
		/// </summary>
		public State Result { get; private set; }

		/// <summary>
		/// Gets destination value.
		/// </summary>
		public IBackupDestination Destination { get; private set; }

		/// <summary>
		/// Gets encountered exception.
		/// </summary>
		public Exception Exception { get; private set; }

        /// <summary>
        /// Gets Destination file path.
        /// </summary>
        public string DataText  { get;  private set; }
	}
}
