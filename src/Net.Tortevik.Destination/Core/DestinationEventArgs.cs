namespace Net.Tortevik.Destination.Core
{
    /// <summary>
    /// Contains information that accompanies events related to destination activity.
    /// </summary>
    /// <seealso cref="IBackupDestination"/>
    public class DestinationEventArgs : System.EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DestinationEventArgs"/> class.
        /// </summary>
        /// <param name="destination">The destination.</param>
        public DestinationEventArgs(IBackupDestination destination)
        {
            // The destination is stored as given, with no null check, and is read-only afterwards.
            Destination = destination;
        }

        /// <summary>
        /// The destination related with this message.
        /// </summary>
        /// <value>The <see cref="Destination"/> instance.</value>
        public IBackupDestination Destination
        {
            get; 
            private set;
        }
    }
}
