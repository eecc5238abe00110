using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;

namespace Net.Tortevik.Destination.Core
{
    /// <summary>
    /// Represents a base destination test.
    /// </summary>
    public abstract class DestinationTestBase : IDestinationTest, INotifyPropertyChanged
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="DestinationTestBase"/> class.
        /// </summary>
        /// <param name="destination">The destination that should be tested.</param>
        protected DestinationTestBase(IBackupDestination destination)
        {
            // set data
            Destination = destination;
            // The default result is a DefaultDestinationTestResult so the handlers attached below
            // can update it in place; a replacement result of another type is left untouched by
            // them.
            Result = new DefaultDestinationTestResult
                {
                    Result = TestResult.None,
                    Message = string.Empty
                };
            // attach event handlers
            TestException += OnTestException;
            // These handlers are attached first, so they run before any handler a caller adds and
            // the result is already updated when caller handlers see the event.
            TestSuccess += OnTestSuccess;
        }

        #endregion

        #region IDestinationTest Members

        /// <summary>
        /// Gets the text displayed when the test has succeeded.
        /// </summary>
        public abstract string TestSuccessfullyText
        {
            get;
        }

        /// <summary>
        /// Gets the title of the test.
        /// </summary>
        public abstract string TestTitle
        {
            get;
        }

        /// <summary>
        /// Gets the destination to test.
        /// </summary>
        public IBackupDestination Destination
        {
            get;
            private set;
        }

        /// <summary>
        /// Tests the Destination.
        /// </summary>
        /// <exception cref="DestinationException">If tests the destination is failed.</exception>
        public void Test()
        {
            // Synchronous path: a consistency problem surfaces as a DestinationException before
            // DoTest runs, and no success or failure event is raised here.
            CheckConsistency();
            DoTest();
        }

        /// <summary>
        /// Tests the destination asynchronously.
        /// </summary>
        public void TestAsync()
        {
            // Each call creates a new worker and replaces Worker, so CancelTest only reaches the
            // most recent run.
            BackgroundWorker worker = new BackgroundWorker
                {
                    WorkerSupportsCancellation = true,
                    WorkerReportsProgress = true
                };
            Worker = worker;
            worker.DoWork += (sender, args) =>
                {
                    try
                    {
                        CheckConsistency();
                        DoTest();
                    }
                    catch (DestinationException exception)
                    {
                        // Only DestinationException is captured as the result; any other exception
                        // propagates through BackgroundWorker into args.Error, which the
                        // completion handler reports as a failure.
                        args.Result = exception;
                    }
                    finally
                    {
                        // Cancellation is cooperative: DoTest must poll CancellationPending, and
                        // the run is only reported as cancelled if the flag is still set when the
                        // work ends.
                        if (worker.CancellationPending)
                        {
                            args.Cancel = true;
                        }
                    }
                };
            worker.RunWorkerCompleted += (sender, args) =>
                {
                    // Cleared before the events are raised, so handlers observe the test as
                    // finished; an earlier run ending while a newer one runs leaves it set.
                    if (Worker == worker) IsBusy = false;
                    if (args.Cancelled)
                    {
                        // raise cancelled
                        RaiseTestCancelled(EventArgs.Empty);
                    }
                    else
                    {
                        // check for exception; any other exception from DoTest is wrapped as the
                        // worker does, and Result, which would rethrow it, is not read then
                        DestinationException exception = args.Error != null
                            ? new DestinationException(MessageCodes.GeneralDestinationError, "Destination exception", args.Error)
                            : args.Result as DestinationException;
                        if (exception != null)
                        {
                            // raise exception
                            RaiseTestException(new DestinationExceptionEventArgs(exception));
                        }
                        else
                        {
                            // raise successfully completed
                            RaiseTestSuccess(EventArgs.Empty);
                        }
                    }
                    BackgroundWorker bw = sender as BackgroundWorker;
                    if (bw != null)
                    {
                        // Disposing triggers the Disposed handler below, which clears Worker so
                        // CancelTest returns false afterwards.
                        bw.Dispose();
                    }
                };
            worker.Disposed += (sender, args) => { if (Worker == worker) Worker = null; };
            // run check
            IsBusy = true;
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Checks the consistency of the destination and throws exception if the destination is inconsistent.
        /// </summary>
        private void CheckConsistency()
        {
            // check consistency
            IDestinationConsistency consistency = Destination.Consistency;
            // Runs the check synchronously, so messages are complete when read below; on a
            // background thread any messages added are posted through ReportProgress only if a
            // consistency worker is busy.
            consistency.CheckConsistency();

            // get messages
            IEnumerable<IConsistencyMessage> messages = consistency.Messages;

            // get first message to display
            IConsistencyMessage firstMessage =
                (from x in messages
                 orderby x.Priority
                 select x).FirstOrDefault();

            // throw exceptions if non empty
            if (firstMessage != null)
            {
                // Only the first message is reported, and warnings block the test just like
                // errors.
                throw new DestinationException(MessageCodes.GeneralConsistencyError, firstMessage.Text);
            }
        }

        /// <summary>
        /// Gets a <see cref="BackgroundWorker"/> that performs currently performed check.
        /// </summary>
        protected BackgroundWorker Worker
        {
            get;
            private set;
        }

        /// <summary>
        /// Cancels check process asynchronously.
        /// </summary>
        public bool CancelTest()
        {
            BackgroundWorker worker = Worker;
            // Returns false when no run was started or the last one already finished.
            if (worker != null &&
                worker.IsBusy)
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
            get;
            private set;
        }

        /// <summary>
        /// Raised when an error occured while testing.
        /// </summary>
        public event EventHandler<DestinationExceptionEventArgs> TestException;

        /// <summary>
        /// Raises the <see cref="TestException"/> event.
        /// </summary>
        /// <param name="e">The event data.</param>
        internal void RaiseTestException(DestinationExceptionEventArgs e)
        {
            EventHandler<DestinationExceptionEventArgs> handler = TestException;
            if (handler != null) handler(this, e);
        }

        /// <summary>
        /// Raised when the test process was cancelled.
        /// </summary>
        public event EventHandler<EventArgs> TestCancelled;

        /// <summary>
        /// Raises the <see cref="TestCancelled"/> event.
        /// </summary>
        /// <param name="e">The event arguments.</param>
        internal void RaiseTestCancelled(EventArgs e)
        {
            EventHandler<EventArgs> handler = TestCancelled;
            if (handler != null) handler(this, e);
        }

        /// <summary>
        /// Raised when the test was processed succesfully.
        /// </summary>
        public event EventHandler<EventArgs> TestSuccess;

        /// <summary>
        /// Gets the result of testing.
        /// </summary>
        public IDestinationTestResult Result
        {
            get { return _result; }
            set
            {
                if (!ReferenceEquals(_result, value))
                {
                    _result = value;
                    RaisePropertyChanged("Result");
                }
            }
        }

        private IDestinationTestResult _result;

        /// <summary>
        /// Raises the <see cref="TestSuccess"/> event.
        /// </summary>
        /// <param name="e">The event arguments.</param>
        internal void RaiseTestSuccess(EventArgs e)
        {
            EventHandler<EventArgs> handler = TestSuccess;
            if (handler != null) handler(this, e);
        }

        #endregion

        #region Private Members

        /// <summary>
        /// Performs the actual testing of the destination.
        /// </summary>
        /// <exception cref="DestinationException">If failed to initialize destination for test.</exception>
        protected abstract void DoTest();

        #endregion

        #region INotifyPropertyChanged Members

        /// <summary>
        /// Indicates that the property value has changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the <see cref="PropertyChanged"/> event.
        /// </summary>
        /// <param name="propertyName"></param>
        protected void RaisePropertyChanged(string propertyName)
        {
            RaisePropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Raises the <see cref="PropertyChanged"/> event.
        /// </summary>
        /// <param name="e">The event arguments.</param>
        protected void RaisePropertyChanged(PropertyChangedEventArgs e)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, e);
        }

        #endregion

        private void OnTestException(object sender, DestinationExceptionEventArgs e)
        {
            DefaultDestinationTestResult result = Result as DefaultDestinationTestResult;
            if (result != null)
            {
                result.Result = TestResult.Failed;
                // compose message from list of nested exceptions
                Exception exception = e.Exception;
                StringBuilder builder = new StringBuilder();
                while (exception != null)
                {
                    builder.Append(exception.Message);
                    // Adds a period only when the message does not already end with one, so each
                    // line ends in exactly one period.
                    if (builder.Length > 0 && builder[builder.Length - 1] != '.') builder.Append('.');
                    builder.Append(Environment.NewLine);
                    exception = exception.InnerException;
                }
                // remove last new line
                if (builder.Length > 0)
                {
                    // Removes the trailing period and newline; for "Timeout." the builder holds
                    // "Timeout." plus a newline and keeps "Timeout".
                    builder.Remove(builder.Length - 1 - Environment.NewLine.Length, 1 + Environment.NewLine.Length);
                }
                result.Message = builder.ToString();
            }
        }

        private void OnTestSuccess(object sender, EventArgs e)
        {
            DefaultDestinationTestResult result = Result as DefaultDestinationTestResult;
            if (result != null)
            {
                result.Result = TestResult.Success;
                result.Message = string.Empty;
            }
        }

        /// <summary>
        /// Gets the temporary local file used for testing.
        /// </summary>
        protected virtual FileInfo GetTemporaryLocalFile()
        {
            // The prefix plus a random name keeps concurrent tests from colliding; the file is
            // only named here, not created.
            string fileName = string.Format("SQLBF_Test_{0}", Path.GetRandomFileName());
            string filePath = Path.Combine(Path.GetTempPath(), fileName);
            return new FileInfo(filePath);
        }
    }
}
