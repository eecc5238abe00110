/*
 * Opens and closes a destination's connection when IsActive is toggled. Switching it on waits
 * until the destination is no longer busy, logs, runs the subclass's OpenConnection through
 * DestinationActions.AttemptAction with the shared Attempts table, and raises OnConnect. Switching
 * it off does the same with CloseConnection and OnDisconnect. The attempts table is static, so
 * every connection in the process uses one array.
 */
using System.Threading;

namespace Net.Tortevik.Destination.Core
{
    using System;

    public abstract class DestinationConnectionBase : IDestinationConnection
    {
        private static readonly object SyncRoot = new object();

        /// <summary>
        /// Built once on first use by Attempts. It is volatile so other threads see the finished
        /// array once it has been set inside the lock.
        /// </summary>
        private static volatile int[] attempts = null;

        private bool isActive;

        protected DestinationConnectionBase(IBackupDestination destination)
        {
            Destination = destination;
        }

        public IBackupDestination Destination { get; private set; }

        public bool IsActive
        {
            get
            {
                return isActive;
            }

            set
            {
                if (this.isActive != value)
                {
                    IBackupDestination destination = Destination;

                    ILogger logger = destination.Logger;

                    var files = destination.Files as DestinationFilesBase;

                    // A DestinationFilesBase may rewrite the destination text for the log;
                    // otherwise the text is logged as is.
                    var text = files != null ? files.GetDestinationTextToLog(destination.Text) : destination.Text;

                    if (value)
                    {
                        // Polls every 250 ms, with no time limit, until IsBusy turns false.
                        while (destination.IsBusy)
                        {
                            Thread.Sleep(250);
                        }

                        logger.LogInfo(string.Format("Connecting to {0}", text));
                        DestinationActions.AttemptAction(OpenConnection, Attempts, this.Destination);

                        RaiseOnConnect(EventArgs.Empty);
                    }
                    else
                    {
                        logger.LogInfo(string.Format("Disconnecting from {0}", text));

                        DestinationActions.AttemptAction(CloseConnection, Attempts, this.Destination);

                        RaiseOnDisconnect(EventArgs.Empty);
                    }

                    // Set only after the open or close and its event have finished. If either
                    // throws out of AttemptAction, the flag keeps its old value and a later
                    // assignment tries again.
                    isActive = value;
                }
            }
        }

        public event EventHandler<EventArgs> OnConnect;

        internal void RaiseOnConnect(EventArgs e)
        {
            var ev = OnConnect;

            if (ev != null)
            {
                ev(this, e);
            }
        }

        public event EventHandler<EventArgs> OnDisconnect;

        internal void RaiseOnDisconnect(EventArgs e)
        {
            var ev = OnDisconnect;

            if (ev != null)
            {
                ev(this, e);
            }
        }

        public bool IsResetConnection
        {
            get
            {
                return DoGetIsResetConnection();
            }
        }

        /// <summary>
        /// Subclasses override this to report a reset; the base always answers false.
        /// </summary>
        protected virtual bool DoGetIsResetConnection()
        {
            return false;
        }

        internal static int[] Attempts
        {
            get
            {
                // Double-checked locking: the lock is taken only while the array is still null,
                // and the second check stops two threads from both creating it. The table holds
                // nine values.
                if (attempts == null)
                {
                    lock (SyncRoot)
                    {
                        if (attempts == null)
                        {
                            attempts = new int[] { 1000, 1000, 1500, 1500, 2500, 2500, 5000, 5000, 10000 };
                        }
                    }
                }

                return attempts;
            }
        }

        protected abstract void OpenConnection();

        protected abstract void CloseConnection();
    }
}
