/*
 * Uploads a set of local files to each registered destination in turn, either synchronously with a
 * result list or on a BackgroundWorker. Both entry points go through the private Run. Run waits
 * for the job's active requests to drain, then for each destination checks cancellation and
 * CheckExecution, opens the connection for the whole upload or toggles it per file, runs the
 * upload delegate and turns failures into DestinationException callbacks. Destinations added here
 * share an inner logger. Its records travel through ProgressChanged while a background run is
 * busy, and straight to Logger otherwise.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.IO;
using System.Threading;

namespace Net.Tortevik.Destination.Core
{
    /// <summary>
    /// Represents destinations worker.
    /// </summary>
    public class DestinationsWorker
    {
        /// <summary>
        /// Gets or sets file paths.
        /// </summary>
        public List<FileInfo> FilePaths { get; set; }

        /// <summary>
        /// Gets or sets job description.
        /// </summary>
        public IJobDescription JobDescription { get; set; }

        /// <summary>
        /// Gets destinations.
        /// </summary>
        public IEnumerable<IBackupDestination> Destinations
        {
            // Exposes the same list that AddDestination fills, typed as a plain sequence, so
            // adding goes through AddDestination, which also wires the logger.
            get { return InnerDestinations; }
        }

        /// <summary>
        /// Gets inner destinations list.
        /// </summary>
        protected List<IBackupDestination> InnerDestinations
        {
            get
            {
                // Created on first access, so this property never returns null.
                return _destinations ?? (_destinations = new List<IBackupDestination>());
            }
        }

        /// <summary>
        /// Adds destination.
        /// </summary>
        /// <param name="destination">Destination.</param>
        public void AddDestination(IBackupDestination destination)
        {
            InnerDestinations.Add(destination);

            // Only destinations derived from BackupDestinationBase receive the inner logger; other
            // implementations are added without one.
            var baseDestination = destination as BackupDestinationBase;
            if (baseDestination != null)
            {
                baseDestination.SetLogger(InnerLogger);
            }
        }

        /// <summary>
        /// Removes destination.
        /// </summary>
        /// <param name="destination">Destination.</param>
        public void RemoveDestination(IBackupDestination destination)
        {
            // Removal leaves the logger already set on the destination in place.
            InnerDestinations.Remove(destination);
        }

        /// <summary>
        /// Clears destinations.
        /// </summary>
        public void ClearDestinations()
        {
            InnerDestinations.Clear();
        }

        #region [====== Synchronous operations ======]

        /// <summary>
        /// Runs synchronously.
        /// </summary>
        /// <param name="fileInfos">File infos.</param>
        /// <param name="checkCancelation">Check cancelation operation delegate.</param>
        /// <param name="exceptionAction">Exception action.</param>
        /// <param name="dataText">Data text.</param>
        /// <param name="runParameters">Instance of <see cref="IRunParameters"/>. Can be null.</param>
        /// <returns>Instance of <see cref="DestinationsWorkerResult"/>.</returns>
        public DestinationsWorkerResult Run(
            IEnumerable<FileInfo> fileInfos, 
            Func<bool> checkCancelation,
            Action<DestinationException> exceptionAction,
            string dataText,
            IRunParameters runParameters)
        {
            // The file list and both delegates are required; runParameters may be null.
            if (fileInfos == null)
            {
                throw new ArgumentNullException("fileInfos");
            }

            if (checkCancelation == null)
            {
                throw new ArgumentNullException("checkCancelation");
            }

            if (exceptionAction == null)
            {
                throw new ArgumentNullException("exceptionAction");
            }

            // Run fills this result with one entry per destination that got past its check,
            // holding dataText and, if the upload failed, the exception.
            var result = new DestinationsWorkerResult();
            Run(
                destination =>
                    {
                        // Backup files to subfolder
                        if (runParameters != null && !string.IsNullOrEmpty(runParameters.SubFolder))
                        {
                            // With a SubFolder set, each destination gets the folder created if
                            // missing and the files uploaded into it; otherwise the overload
                            // without a folder is used.
                            if (!destination.Files.IsFolderExists(runParameters.SubFolder))
                            {
                                destination.Files.CreateFolder(runParameters.SubFolder);
                            }

                            destination.Files.UploadFiles(fileInfos, runParameters.SubFolder);
                        }
                        else
                        {
                            destination.Files.UploadFiles(fileInfos);
                        }
                    }, 
                checkCancelation, 
                exceptionAction, 
                dataText,
                result);

            return result;
        }

        /// <summary>
        /// Hooked only for destinations whose connection resets, so the connection is opened just
        /// before each file and closed by AfterUploadFile right after it.
        /// </summary>
        private void BeforeUploadFile(object sender, FileUploadEventArgs e)
        {
            var files = sender as IDestinationFiles;
            files.Destination.Connection.IsActive = true;
        }

        private void AfterUploadFile(object sender, FileUploadEventArgs e)
        {
            var files = sender as IDestinationFiles;
            files.Destination.Connection.IsActive = false;
        }

        #endregion

        #region [====== Asynchronous operations ======]

        /// <summary>
        /// Runs asynchronously.
        /// </summary>
        public void RunAsync()
        {
            // A new worker is created on every call; calling this while a previous run is still
            // busy replaces the Worker reference, so CancelAsync and logging then target only the
            // newest worker, which the previous one's end leaves in place.
            Worker = CreateBackroundWorker();
            // The worker receives this instance as its argument, while DoWork works from the
            // captured state, chiefly FilePaths.
            Worker.RunWorkerAsync(this);
        }
        
        /// <summary>
        /// Cancel asynchronous operation.
        /// </summary>
        public void CancelAsync()
        {
            // Read once into a local because the Disposed handler may clear Worker at any moment.
            // Cancellation is only a request, which Run sees before the next destination.
            var worker = Worker;
            if (worker != null && worker.IsBusy)
            {
                worker.CancelAsync();
            }
        }

        #endregion

        #region [====== Background worker operation ======]

        /// <summary>
        /// Gets BackgroundWorker.
        /// </summary>
        protected BackgroundWorker Worker { get; private set; }

        /// <summary>
        /// Creates BackroundWorker.
        /// </summary>
        private BackgroundWorker CreateBackroundWorker()
        {
            // Progress reporting carries log records and exceptions rather than percentages, and
            // cancellation support lets CancelAsync set CancellationPending.
            var worker = new BackgroundWorker
                {
                    WorkerReportsProgress = true,
                    WorkerSupportsCancellation = true
                };

            // Clearing Worker on dispose makes the inner logger fall back to logging directly once
            // a run has finished; a newer run's worker is kept.
            worker.Disposed += (sender, args) =>
                {
                    if (Worker == worker) Worker = null;
                };
            
            worker.RunWorkerCompleted += (sender, args) =>
                {
                    // A run that threw outside an upload, such as in CheckExecution, is reported
                    // as the upload errors are.
                    if (args.Error != null)
                    {
                        RaiseDestinationException(new DestinationExceptionEventArgs(new DestinationException(MessageCodes.GeneralDestinationError, "Destination exception", args.Error)));
                    }
                    // Each run disposes its own worker here, which in turn fires the Disposed
                    // handler above.
                    var backgroundWorker = sender as BackgroundWorker;
                    if (backgroundWorker != null)
                    {
                        backgroundWorker.Dispose();
                    }
                };

            worker.ProgressChanged += (sender, args) =>
                {
                    // UserState holds either a log record from the inner logger or a
                    // DestinationException from DoWork; each is tested by type, so any other
                    // payload is ignored.
                    var record = args.UserState as ILogRecord;

                    // Records go to the outer Logger, not the inner one, so they are not sent back
                    // into ReportProgress.
                    var logger = Logger;
                    if (record != null && logger != null)
                    {
                        logger.Log(record);
                    }

                    var destinationException = args.UserState as DestinationException;
                    if (destinationException != null)
                    {
                        RaiseDestinationException(new DestinationExceptionEventArgs(destinationException));
                    }
                };

            // The background path uploads FilePaths with no subfolder, an empty data text and no
            // result list. It reports each DestinationException through ReportProgress, so the
            // DestinationException event is raised from ProgressChanged rather than directly
            // inside DoWork.
            worker.DoWork += (sender, args) =>
                {
                    Run(
                        destination =>
                            {
                                destination.Files.UploadFiles(FilePaths);      
                            },
                        () => 
                        {
                            // Cancellation is read from this worker itself, so CancelAsync stops
                            // the loop before the next destination.
                            return worker.CancellationPending;
                        },
                        exception => 
                        {
                            worker.ReportProgress(PercentProgress, exception);
                        }, 
                        string.Empty,
                        null);
                };

            return worker;
        }

        /// <summary>
        /// Gets percent progress.
        /// </summary>
        protected int PercentProgress { get; private set; }
        
        #endregion

        #region [====== Destination exception event ======]

        /// <summary>
        /// Triggered when destination exception occur.
        /// </summary>
        public event EventHandler<DestinationExceptionEventArgs> DestinationException;

        /// <summary>
        /// Raises DestinationException event.
        /// </summary>
        /// <param name="e">Event args.</param>
        protected void RaiseDestinationException(DestinationExceptionEventArgs e)
        {
            // Copied to a local so the null check and the call see the same delegate.
            EventHandler<DestinationExceptionEventArgs> handler = DestinationException;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        #endregion

        #region [====== Generic operation ======]

        /// <summary>
        /// General method to run synchronzation.
        /// </summary>
        /// <param name="uploadAction">Upload action delegate.</param>
        /// <param name="checkCancelation">Check cancelation operation delegate.</param>
        /// <param name="exceptionAction">Exception action.</param>
        /// <param name="dataText">Data text.</param>
        /// <param name="result">Instance of <see cref="DestinationsWorkerResult"/>. Can be null.</param>
        private void Run(
            Action<IBackupDestination> uploadAction,
            Func<bool> checkCancelation,
            Action<DestinationException> exceptionAction,
            string dataText,
            DestinationsWorkerResult result)
        {
            // Results are cleared before anything else, so a reused result object holds only
            // entries from this run, even when there are no destinations.
            IEnumerable<IBackupDestination> destinations = Destinations;
            List<DestinationResult> resultItems = result != null ? result.ItemsList : null;
            if (resultItems != null)
            {
                resultItems.Clear();
            }

            if (destinations == null)
            {
                return;
            }
            
            PercentProgress = 0;

            IJobDescription jobDescription = JobDescription;
            if (jobDescription != null)
            {
                // Blocks the calling thread, polling every 100 ms, until the job reports no active
                // requests; cancellation is only checked after this wait.
                while (jobDescription.ActiveRequests.Any())
                {
                    Thread.Sleep(100);
                }

                if (jobDescription.TrialModeInfo != null && jobDescription.TrialModeInfo.IsTrial)
                {
                    string message = string.Format(
                        Resources.Strings.TrialMode01Message,
                        jobDescription.TrialModeInfo.StartDate,
                        jobDescription.TrialModeInfo.EndDate);
                    // The trial notice goes to the outer Logger, with the trial start and end
                    // dates filled into the resource text.
                    Logger.LogInfo(message);
                }
            }

            foreach (IBackupDestination destination in destinations)
            {
                // Cancellation is checked once per destination, before it starts, so an upload
                // already under way is not interrupted.
                if (checkCancelation())
                {
                    break;
                }

                string message;
                bool checkResult = destination.CheckExecution(out message);
                // A failed check skips the destination only when it comes with a message. That
                // message is reported as a verification exception, and no result entry is added. A
                // failed check with an empty message still goes on to the upload.
                if (checkResult == false && string.IsNullOrEmpty(message) == false)
                {
                    var exception = new DestinationException(MessageCodes.DestinationVerificationException, message);
                    exceptionAction(exception);
                    continue;
                }

                // The prior state is remembered so that finally closes only a connection this loop
                // opened.
                bool connectionActiveState = destination.Connection.IsActive;
                try
                {
                    // Connections that reset are left closed here; the upload hooks open them per
                    // file instead.
                    if (connectionActiveState == false 
                        && destination.Connection.IsResetConnection == false)
                    {
                        destination.Connection.IsActive = true;
                    }

                    // The hooks are attached just for this destination's upload and removed in
                    // finally, so they do not pile up across runs.
                    if (destination.Connection.IsResetConnection)
                    {
                        destination.Files.BeforeUpload += BeforeUploadFile;
                        destination.Files.AfterUpload += AfterUploadFile;
                    }

                    uploadAction(destination);

                    if (resultItems != null)
                    {
                        resultItems.Add(
                            new DestinationResult(destination, dataText));
                    }
                }
                catch (DestinationException e)
                {
                    if (resultItems != null)
                    {
                        resultItems.Add(
                            new DestinationResult(destination, dataText, e));
                    }

                    exceptionAction(e);
                }
                catch (Exception e)
                {
                    // Other exceptions are wrapped with GeneralDestinationError for the callback,
                    // while the result entry keeps the original exception.
                    var exception = new DestinationException(MessageCodes.GeneralDestinationError, "Destination exception", e);

                    if (resultItems != null)
                    {
                        resultItems.Add(
                            new DestinationResult(destination, dataText, e));
                    }

                    exceptionAction(exception);
                }
                finally
                {
                    // IsResetConnection is read again here, so it must not change during the
                    // upload, or the hooks would stay attached.
                    if (destination.Connection.IsResetConnection)
                    {
                        destination.Files.BeforeUpload -= BeforeUploadFile;
                        destination.Files.AfterUpload -= AfterUploadFile;
                    }

                    if (connectionActiveState == false
                        && destination.Connection.IsResetConnection == false)
                    {
                        // Closing errors are swallowed so they neither replace an exception
                        // already thrown nor stop the loop over the remaining destinations.
                        try
                        {
                            destination.Connection.IsActive = false;
                        }
                        catch (Exception)
                        {
                            // ignored
                        }
                    }
                }
            }
        }

        #endregion

        #region [====== DestinationsWorker.InnerLogger ======]

        /// <summary>
        /// Gets reference to inner logger.
        /// </summary>
        protected ILogger InnerLogger
        {
            get
            {
                // Only destinations added through AddDestination get this logger, and all of them
                // share this one instance.
                if (_innerLogger == null)
                {
                    // Double's checked locking
                    lock (_loggerSyncRoot)
                    {
                        if (_innerLogger == null)
                        {
                            var logger = new DefaultLogger();
                            logger.OnLog +=
                                (sender, args) =>
                                    {
                                        // While a background run is busy, records go through
                                        // ReportProgress so that ProgressChanged hands them to
                                        // Logger; otherwise they go to Logger at once. A record
                                        // logged while Worker is null or finished therefore still
                                        // reaches Logger.
                                        var backgroundWorker = Worker;
                                        if (backgroundWorker != null && backgroundWorker.IsBusy)
                                        {
                                            backgroundWorker.ReportProgress(PercentProgress, args.Record);
                                        }
                                        else
                                        {
                                            ILogger outerLogger = Logger;
                                            if (outerLogger != null)
                                            {
                                                outerLogger.Log(args.Record);
                                            }
                                        }
                                    };
                            // Assigned only after the handler is attached, so a thread reading the
                            // field without the lock never sees a logger without routing.
                            _innerLogger = logger;
                        }
                    }
                }

                return _innerLogger;
            }
        }

        #endregion

        #region [====== Logger ======]

        /// <summary>
        /// Gets or sets logger.
        /// </summary>
        public ILogger Logger
        {
            // A lazily created DefaultLogger has no OnLog subscriber, so records sent to it are
            // dropped until a caller assigns a logger or subscribes.
            get { return _logger ?? (_logger = new DefaultLogger()); }
            set { _logger = value; }
        }

        #endregion

        #region [====== Members ======]

        private readonly object _loggerSyncRoot = new object();
        /// <summary>
        /// Volatile so the unlocked first check in InnerLogger sees a fully published logger.
        /// </summary>
        private volatile ILogger _innerLogger;
        private ILogger _logger;
        
        private List<IBackupDestination> _destinations;

        #endregion
    }
}
