using System;

namespace Net.Tortevik.Destination.Core
{
    /// <summary>
    /// Contains arguments of the <see cref="DestinationConsistencyBase.ConsistencyChanged"/> event.
    /// </summary>
    public class ConsistencyChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes new instance.
        /// </summary>
        /// <param name="addedMessage">Added consistency message.</param>
        /// <param name="removedMessage">Removed consistency message.</param>
        public ConsistencyChangedEventArgs(IConsistencyMessage addedMessage, IConsistencyMessage removedMessage)
        {
            // Either argument may be null when a change only adds or only removes a message.
            AddedMessage = addedMessage;
            RemovedMessage = removedMessage;
        }

        /// <summary>
        /// Gets added consistency message.
        /// </summary>
        public IConsistencyMessage AddedMessage { get; private set; }

        /// <summary>
        /// Gets removed consistency message.
        /// </summary>
        public IConsistencyMessage RemovedMessage { get; private set; }
    }
}
