using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Net.Tortevik.Destination.Utils;

namespace Net.Tortevik.Destination.Core
{
    /// <summary>
    /// Represents an abstract destination consistency.
    /// </summary>
    public abstract class DestinationConsistencyBase : IDestinationConsistency
    {
        /// <summary>
        /// Volatile together with the lock gives double-checked lazy creation of the list in
        /// Messages.
        /// </summary>
        private volatile List<IConsistencyMessage> _messages;
        private readonly object _syncRoot = new object();

        /// <summary>
        /// The code of the message that reports an asynchronous check that threw.
        /// </summary>
        public const string ConsistencyCodeCheckError = "check:error";

        /// <summary>
        /// Initializes a new instance of the <see cref="DestinationConsistencyBase"/> class.
        /// </summary>
        /// <param name="destination">The destination.</param>
        protected DestinationConsistencyBase(IBackupDestination destination)
        {
            // store data
            Destination = destination;
        }

        #region IDestinationConsistency Members

        /// <summary>
        /// Gets the destination for consistency check.
        /// </summary>
        public IBackupDestination Destination
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets all messages.
        /// </summary>
        public IEnumerable<IConsistencyMessage> Messages
        {
            get
            {
                if (_messages == null)
                {
                    lock (_syncRoot)
                    {
                        if (_messages == null)
                        {
                            _messages = new List<IConsistencyMessage>();
                        }
                    }
                }
                return _messages;
            }
        }

        /// <summary>
        /// Gets inner messages list.
        /// </summary>
        protected List<IConsistencyMessage> InnerMessagesList
        {
            // Forces creation of the list through Messages when it does not exist yet, so callers
            // never receive null.
            get { return _messages ?? (List<IConsistencyMessage>) Messages; }
        }

        /// <summary>
        /// Adds the message to queue.
        /// </summary>
        /// <param name="message">The message to add.</param>
        protected void AddMessage(IConsistencyMessage message)
        {
            // post message to background thread for asynchronous checks
            BackgroundWorker worker = Worker;
            // While a background check runs, the change is marshalled through ReportProgress so
            // the list and ConsistencyChanged are touched on the thread that started the worker.
            if (worker != null && worker.IsBusy)
            {
                try
                {
                    // Exceptions are swallowed, so a report that fails, for example once the
                    // worker has completed, silently drops the message.
                    worker.ReportProgress(0, new ConsistencyChangedEventArgs(message, null));
                }
                catch
                {
                }
            }
            else
            {
                // post message right now for synchronous checks
                DoAddMessage(message);
            }
        }

        private void DoAddMessage(IConsistencyMessage message)
        {
            List<IConsistencyMessage> messages = InnerMessagesList;
            // Contains uses the message's equality, whereas removal matches by Code; adding a
            // second message with the same Code but unequal value keeps both.
            if (!messages.Contains(message))
            {
                messages.Add(message);
                RaiseConsistencyChanged(new ConsistencyChangedEventArgs(message, null));
            }
        }

        /// <summary>
        /// Removes the message from queue.
        /// </summary>
        /// <param name="message">The message to remove.</param>
        protected void RemoveMessage(IConsistencyMessage message)
        {
            // post message to background thread for asynchronous checks
            BackgroundWorker worker = Worker;
            if (worker != null && worker.IsBusy)
            {
                try
                {
                    worker.ReportProgress(0, new ConsistencyChangedEventArgs(null, message));
                }
                catch
                {
                }
            }
            else
            {
                // post message right now for synchronous checks
                DoRemoveMessage(message);
            }
        }

        private void DoRemoveMessage(IConsistencyMessage message)
        {
            List<IConsistencyMessage> messages = InnerMessagesList;
            // Removal is by Code, so every message sharing the code goes, and the event carries
            // only the given instance.
            if (messages.Any(x => x.Code == message.Code))
            {
                messages.RemoveAll(x => x.Code == message.Code);
                RaiseConsistencyChanged(new ConsistencyChangedEventArgs(null, message));
            }
        }

        /// <summary>
        /// Removes the message by <paramref name="messageCode"/>.
        /// </summary>
        /// <param name="messageCode">The message code.</param>
        protected void RemoveMessages(string messageCode)
        {
            // Iterates a snapshot because RemoveMessage may change the live list synchronously.
            List<IConsistencyMessage> messages = InnerMessagesList.ToList();
            lock (_syncRoot)
            {
                IEnumerable<IConsistencyMessage> removedMessages = messages.Where(x => x.Code == messageCode);
                foreach (IConsistencyMessage message in removedMessages)
                {
                    RemoveMessage(message);
                }
            }
        }

        /// <summary>
        /// Clears the queue of messages.
        /// </summary>
        public void ClearMessages()
        {
            List<IConsistencyMessage> messages = InnerMessagesList;
            // convert to array to avoid iterator invalidation
            IConsistencyMessage[] messagesCopy = messages.ToArray();
            // Listeners are notified only after the list is already empty.
            messages.Clear();
            // raise one event per removed message
            foreach (IConsistencyMessage message in messagesCopy)
            {
                RaiseConsistencyChanged(new ConsistencyChangedEventArgs(null, message));
            }
        }

        /// <summary>
        /// Searches the message.
        /// </summary>
        /// <param name="code">The code.</param>
        /// <returns>Message with specified <paramref name="code"/>.</returns>
        public IConsistencyMessage SearchMessage(string code)
        {
            IEnumerable<IConsistencyMessage> messages = Messages;
            return messages.FirstOrDefault(consistencyMessage => consistencyMessage.Code == code);
        }

        /// <summary>
        /// Checks the consistency of the destination synchronously.
        /// </summary>
        public void CheckConsistency()
        {
            // Begin and Complete bracket the check even when no messages change; an exception in
            // DoCheckConsistency skips Complete.
            RaiseConsistencyCheckBegin(System.EventArgs.Empty);
            RemoveMessages(ConsistencyCodeCheckError);
            DoCheckConsistency();
            RaiseConsistencyCheckComplete(System.EventArgs.Empty);
        }

        /// <summary>
        /// Checks the consistency of the destionation asynchronously.
        /// </summary>
        public void CheckConsistencyAsync()
        {
            RaiseConsistencyCheckBegin(System.EventArgs.Empty);
            RemoveMessages(ConsistencyCodeCheckError);
            BackgroundWorker worker = new BackgroundWorker
                                          {
                                              WorkerReportsProgress = true,
                                              WorkerSupportsCancellation = true
                                          };
            // ProgressChanged runs on the thread that called RunWorkerAsync when it has a
            // synchronization context, such as the UI thread, which keeps list changes off the
            // worker thread.
            worker.ProgressChanged += (sender, args) =>
                                          {
                                              // find message to add
                                              ConsistencyChangedEventArgs eventArgs =
                                                  args.UserState as ConsistencyChangedEventArgs;
                                              if (eventArgs != null)
                                              {
                                                  if (eventArgs.AddedMessage != null)
                                                  {
                                                      DoAddMessage(eventArgs.AddedMessage);
                                                  }
                                                  if (eventArgs.RemovedMessage != null)
                                                  {
                                                      DoRemoveMessage(eventArgs.RemovedMessage);
                                                  }
                                              }
                                          };
            worker.RunWorkerCompleted +=
                (sender, args) =>
                    {
                        BackgroundWorker bw = sender as BackgroundWorker;
                        // Dispose fires Disposed, which clears Worker before Complete is raised,
                        // so IsBusy reads false inside Complete handlers.
                        bw.Dispose();
                        // A check that threw is reported as an error message, which the next check
                        // removes.
                        if (args.Error != null)
                        {
                            AddMessage(new DefaultConsistencyMessage(ConsistencyCodeCheckError, ConsistencyType.Error, args.Error.GetFullMessage(), 0));
                        }
                        RaiseConsistencyCheckComplete(System.EventArgs.Empty);
                    };
            worker.Disposed += (sender, args) => Worker = null;
            worker.DoWork += (sender, args) => DoCheckConsistency();
            // Worker must be set before RunWorkerAsync so AddMessage sees a busy worker and posts
            // through ReportProgress.
            Worker = worker;
            worker.RunWorkerAsync(this);
        }

        /// <summary>
        /// Cancels consistency check process.
        /// </summary>
        /// <returns>True if a check process was currently running and was stopped.</returns>
        public bool CancelConsistencyCheck()
        {
            BackgroundWorker worker = Worker;
            if (worker != null && worker.IsBusy)
            {
                worker.CancelAsync();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Gets a value indicating whether the check process is currently busy.
        /// </summary>
        public bool IsBusy
        {
            get
            {
                BackgroundWorker worker = Worker;
                return worker != null && worker.IsBusy;
            }
        }

        /// <summary>
        /// Raised when the check process has began.
        /// </summary>
        public event System.EventHandler<System.EventArgs> ConsistencyCheckBegin;

        /// <summary>
        /// Raises the <see cref="ConsistencyCheckBegin"/> event.
        /// </summary>
        /// <param name="e">The event data.</param>
        protected void RaiseConsistencyCheckBegin(System.EventArgs e)
        {
            System.EventHandler<System.EventArgs> handler = ConsistencyCheckBegin;
            if (handler != null) handler(this, e);
        }

        #endregion

        /// <summary>
        /// Gets a <see cref="BackgroundWorker"/> that performs currently performed check.
        /// </summary>
        public BackgroundWorker Worker
        {
            get;
            private set;
        }

        /// <summary>
        /// Raised when consistency issues have changed.
        /// </summary>
        public event System.EventHandler<ConsistencyChangedEventArgs> ConsistencyChanged;

        /// <summary>
        /// Posts the add consistency message synchronously.
        /// </summary>
        /// <param name="message">The message.</param>
        public void PostAddConsistencyMessage(IConsistencyMessage message)
        {
            DoAddMessage(message);
        }

        /// <summary>
        /// Posts the remove consistency message synchronously.
        /// </summary>
        /// <param name="message">The message.</param>
        public void PostRemoveConsistencyMessage(IConsistencyMessage message)
        {
            DoRemoveMessage(message);
        }

        /// <summary>
        /// Raises the <see cref="ConsistencyChanged"/> event.
        /// </summary>
        /// <param name="e">The event data.</param>
        protected void RaiseConsistencyChanged(ConsistencyChangedEventArgs e)
        {
            System.EventHandler<ConsistencyChangedEventArgs> handler = ConsistencyChanged;
            if (handler != null) handler(this, e);
        }

        /// <summary>
        /// Performs the actual check of consistency.
        /// </summary>
        protected abstract void DoCheckConsistency();

        /// <summary>
        /// Raised when the check has completed.
        /// </summary>
        public event System.EventHandler<System.EventArgs> ConsistencyCheckComplete;

        /// <summary>
        /// Raises the <see cref="ConsistencyCheckComplete"/> event.
        /// </summary>
        /// <param name="e">The event data.</param>
        protected void RaiseConsistencyCheckComplete(System.EventArgs e)
        {
            System.EventHandler<System.EventArgs> handler = ConsistencyCheckComplete;
            if (handler != null) handler(this, e);
        }
    }
}
