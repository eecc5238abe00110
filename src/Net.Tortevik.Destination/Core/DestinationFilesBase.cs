/*
 * Keeps the file operations on a backup destination (existence checks, folder creation, upload,
 * delete, search, verification and cleanup of old backups) in one place, while subclasses supply
 * only the storage-specific Do* primitives and the path separator. Each public operation sends its
 * primitive through DoRemoteAction or DoRemoteFunction. Those open the destination connection if
 * it is closed, then run the primitive through AttemptAction or AttemptFunction, which retry on
 * retryable DestinationException using the delays in DestinationConnectionBase.Attempts.
 * UploadFile runs a fixed sequence: skip check, size limit, BeforeUpload, transfer, verification,
 * AfterUpload. The batch uploads delete the files they already sent when a later file fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;

namespace Net.Tortevik.Destination.Core
{
    /// <summary>
    /// Subclasses implement the abstract Do* members; the public members add connection handling,
    /// retries, logging and events around them.
    /// </summary>
    public abstract class DestinationFilesBase : IDestinationFiles
    {
        #region IDestinationFiles implementation members
        public event EventHandler<FileUploadEventArgs> BeforeUpload;
        public event EventHandler<FileUploadEventArgs> AfterUpload;
        #endregion

        //---------------------------------------------------------------------------------------------
        #region Constructor
        protected DestinationFilesBase(IBackupDestination destination)
        {
            Destination = destination;
            UseSafeUpload = true;
        }
        #endregion

        #region Temporary File Name
        private const string DefaultTemporaryFileExtension = ".tmp";
        private const string TemporaryFileSuffix = "_";

        /// <summary>
        /// Examples: "report.zip" becomes "report.tmp", "notes" becomes "notes.tmp", and "a.tmp"
        /// becomes "a.tmp_" so the temporary name never equals the original. Null or empty input is
        /// returned unchanged.
        /// </summary>
        public virtual string GetTemporaryFileName(string fileName)
        {
            if (!String.IsNullOrEmpty(fileName))
            {
                var ext = Path.GetExtension(fileName);
                if (ext == DefaultTemporaryFileExtension)
                    ext += TemporaryFileSuffix;
                else
                    ext = String.IsNullOrEmpty(ext) ? DefaultTemporaryFileExtension : GetTemporaryFileExtansion(ext);
                return Path.ChangeExtension(fileName, ext);
            }
            return fileName;
        }

        /// <summary>
        /// Returns ".tmp" whatever extension it is given; Cleanup maps backup extensions through
        /// this method to learn which file endings mark leftover temporary files.
        /// </summary>
        public string GetTemporaryFileExtansion(string fileExtension)
        {
            return DefaultTemporaryFileExtension;
        }
        #endregion

        #region IDestinationFiles implementation
        /// <summary>
        /// The array may hold several accepted separators; CombinePaths uses its first element when
        /// it has to insert one.
        /// </summary>
        public char[] PathSeparator
        {
            get { return DoGetPathSeparator(); }
        }

        protected abstract Char[] DoGetPathSeparator();

        protected virtual String UpdatePath(String path) { return path; }

        /// <summary>
        /// Joins with exactly one separator at the seam. For a "\" separator: "a\" + "\b" gives
        /// "a\b" (one leading char of path2 dropped), "a" + "\b" gives "a\b" as is, and "a" + "b"
        /// gives "a\b". Only one duplicate character is removed, and an empty side returns the
        /// other side unchanged.
        /// </summary>
        public string CombinePaths(String path1, String path2)
        {
            if (String.IsNullOrEmpty(path1)) return path2;
            if (String.IsNullOrEmpty(path2)) return path1;
            var pathSeparator = this.PathSeparator;
            if (pathSeparator.Contains(path1.Last()) && pathSeparator.Contains(path2.First()))
            {
                string path = path2.Substring(1);
                return path1 + path;
            }
            if (pathSeparator.Contains(path1.Last()) || pathSeparator.Contains(path2.First()))
            {
                return path1 + path2;
            }
            return path1 + pathSeparator[0] + path2;
        }

        /// <summary>
        /// The check runs through DoRemoteFunction, so it gets the connection handling and retries;
        /// it is the first thing the private Cleanup calls for every folder.
        /// </summary>
        public Boolean IsFolderExists(String path)
        {
            Func<Boolean> isLogicalFolderExists = () =>
                {
                    return this.DoIsFolderExists(path);
                };

            return this.DoRemoteFunction<Boolean>(isLogicalFolderExists, null);
        }

        protected abstract Boolean DoIsFolderExists(String path);

        public Boolean IsFileExists(String path)
        {
            Func<Boolean> isLogicalFileExists = () =>
            {
                return this.DoIsFileExists(path);
            };

            return this.DoRemoteFunction<Boolean>(isLogicalFileExists, null);
        }

        protected abstract Boolean DoIsFileExists(String path);

        /// <summary>
        /// The lambda receives the instance from AttemptAction, so the same delegate can be called
        /// again on each retry.
        /// </summary>
        public void CreateFolder(String path)
        {
            Action<DestinationFilesBase> doCreateFolder = (x) =>
            {
                x.DoCreateFolder(path);
            };

            this.DoRemoteAction(doCreateFolder, null);
        }

        protected abstract void DoCreateFolder(String path);

        public Boolean UseSafeUpload { get; set; }

        public IBackupDestination Destination { get; protected set; }

        /// <summary>
        /// The file's bare name becomes the remote path, so the file lands directly in the
        /// destination root.
        /// </summary>
        public void UploadFile(FileInfo localFile)
        {
            this.UploadFile(localFile, localFile.Name);
        }

        /// <summary>
        /// Order matters: the skip check and size limit run before BeforeUpload, so handlers never
        /// see a file that is rejected or skipped. AfterUpload fires only after the remote copy
        /// passed verification.
        /// </summary>
        public void UploadFile(FileInfo localFile, String remotePath)
        {
            if (localFile == null)
                throw new ArgumentNullException("localFile");

            var logger = this.Destination.Logger;

            // When the subclass reports that the target already is this file, the method logs and
            // returns without raising either event.
            if (IsFileOnDestination(localFile, remotePath))
            {
                logger.LogInfo(String.Format(Resources.Strings.FileIsOnTheDestination, localFile.Name));
                return;
            }

            Exception e;

            if (!CheckFileBeforeUpload(localFile, out e))
            {
                throw e;
            }

            FileUploadEventArgs eventArgs =
                new FileUploadEventArgs(localFile, remotePath);

            RaiseBeforeUpload(eventArgs);

            // The log delegate runs once before the first attempt, not on each retry; the transfer
            // itself is retried by AttemptAction.
            DoRemoteAction(src => src.DoUploadFile(localFile, remotePath),
                           da => da.LogInfo(String.Format(Resources.Strings.Uploading0To1Remote2, localFile.Name, GetDestinationTextToLog(this.Destination.Text), remotePath)));

            String message;
            // A verification failure is thrown straight away, not retried, and AfterUpload is then
            // not raised for this file.
            if (!VerifyFile(localFile, remotePath, out message))
            {
                throw new DestinationException(MessageCodes.FileVerificationException, message);
            }

            logger.LogInfo(Resources.Strings.RemoteFileSizeVerified);

            RaiseAfterUpload(eventArgs);
        }

        protected virtual bool IsFileOnDestination(FileInfo fileInfo, string remotePath)
        {
            return false;
        }

        /// <summary>
        /// Materializing the sequence first means a lazy enumerable is read only once. On any
        /// failure, every file uploaded so far is deleted, the error is logged and the original
        /// exception is rethrown.
        /// </summary>
        public void UploadFiles(IEnumerable<FileInfo> localFiles)
        {
            if (localFiles == null)
                throw new ArgumentNullException("localFiles");

            var fileList = localFiles.ToArray();
            var uploadedFiles = new List<String>(fileList.Length);

            try
            {
                foreach (FileInfo fi in fileList)
                {
                    this.UploadFile(fi);
                    // A name is recorded only after its UploadFile returned, so the rollback never
                    // deletes the file that caused the failure.
                    uploadedFiles.Add(fi.Name);
                }
            }
            catch (Exception e)
            {
                this.Destination.Logger.LogError(e);

                DeleteFilesSilent(uploadedFiles);
                throw;
            }
        }

        /// <summary>
        /// Files and remote paths are paired by position, so both sequences must have the same
        /// length; the rollback deletes by the paired remote path.
        /// </summary>
        public void UploadFiles(IEnumerable<FileInfo> locaFiles, IEnumerable<String> remotePaths)
        {
            if (locaFiles == null)
                throw new ArgumentNullException("locaFiles");
            if (remotePaths == null)
                throw new ArgumentNullException("remotePaths");

            var localFileArray = locaFiles.ToArray();
            var remotePathsArray = remotePaths.ToArray();

            if (localFileArray.Length != remotePathsArray.Length)
                throw new ArgumentException("Length of localFiles argument is not equal to length of remotePaths");

            var uploadedFiles = new List<String>(localFileArray.Length);

            try
            {
                for (int counter = 0; counter < localFileArray.Length; counter++)
                {
                    FileInfo fileInfo = localFileArray[counter];

                    String remotePath = remotePathsArray[counter];

                    this.UploadFile(fileInfo, remotePath);

                    uploadedFiles.Add(remotePath);
                }
            }
            catch (Exception e)
            {
                this.Destination.Logger.LogError(e);

                DeleteFilesSilent(uploadedFiles);
                throw;
            }
        }

        /// <summary>
        /// A null or empty folder falls back to the root-level overload; otherwise each file goes
        /// to folder + name, e.g. "daily" + "db.bak" becomes "daily\db.bak" with a "\" separator.
        /// </summary>
        public void UploadFiles(IEnumerable<FileInfo> localFiles, String remotePath)
        {
            if (localFiles == null)
                throw new ArgumentNullException("localFiles");

            if (String.IsNullOrEmpty(remotePath))
            {
                this.UploadFiles(localFiles);
                return;
            }

            var fileList = localFiles.ToArray();
            var uploadedFiles = new List<String>(fileList.Length);

            try
            {
                foreach (FileInfo fi in fileList)
                {
                    String remoteFilePath = this.CombinePaths(remotePath, fi.Name);
                    this.UploadFile(fi, remoteFilePath);
                    uploadedFiles.Add(remoteFilePath);
                }
            }
            catch (Exception e)
            {
                this.Destination.Logger.LogError(e);

                DeleteFilesSilent(uploadedFiles);
                throw;
            }
        }

        /// <summary>
        /// Best-effort rollback: each deletion is tried on its own, and a failure is only logged as
        /// a warning so the remaining files are still tried and the caller's original exception is
        /// not replaced.
        /// </summary>
        private void DeleteFilesSilent(IEnumerable<String> remoteFiles)
        {
            foreach (var filename in remoteFiles)
            {
                try
                {
                    var localFileName = filename;
                    DoRemoteAction((x) => DeleteFile(localFileName), null);
                }
                catch (Exception e)
                {
                    this.Destination.Logger.LogWarning(e);
                }
            }
        }

        protected void RaiseBeforeUpload(FileUploadEventArgs e)
        {
            // Copying the delegate to a local first keeps a handler removed on another thread
            // between the null check and the call from causing a NullReferenceException.
            EventHandler<FileUploadEventArgs> handler = BeforeUpload;

            if (handler != null)
            {
                handler(this, e);
            }
        }

        protected void RaiseAfterUpload(FileUploadEventArgs e)
        {
            EventHandler<FileUploadEventArgs> handler = AfterUpload;

            if (handler != null)
            {
                handler(this, e);
            }
        }

        protected abstract void DoUploadFile(FileInfo localFile, String remotePath);

        /// <summary>
        /// Leading and trailing separators are trimmed before deleting and logging, e.g.
        /// "\daily\a.zip\" becomes "daily\a.zip".
        /// </summary>
        public void DeleteFile(String remotePath)
        {
            var normalPath = remotePath.Trim(this.PathSeparator);

            DoRemoteAction(src => src.DoDeleteFile(normalPath),
                              da => da.LogInfo(String.Format(Resources.Strings.Deleting0From1, normalPath, GetDestinationTextToLog(this.Destination.Text))));
        }

        protected abstract void DoDeleteFile(String remotePath);

        public IRemoteFileInfo[] Search(String path, String searchPattern)
        {
            Func<IRemoteFileInfo[]> search = () =>
            {
                return this.DoSearch(path, searchPattern);
            };

            return this.DoRemoteFunction<IRemoteFileInfo[]>(search, null);
        }

        protected abstract IRemoteFileInfo[] DoSearch(String path, String searchPattern);

        /// <summary>
        /// Lambdas cannot capture out parameters, so the result and message go through locals
        /// captured by the closure and are copied out after the remote action returns.
        /// </summary>
        public Boolean VerifyFile(FileInfo localFile, String remotePath, out String message)
        {
            var result = false;
            var messageText = String.Empty;

            Action<DestinationFilesBase> doVerify = (x) =>
            {
                result = x.DoVerifyFile(localFile, remotePath, out messageText);
            };

            this.DoRemoteAction(doVerify, null);

            message = messageText;

            return result;
        }

        protected abstract Boolean DoVerifyFile(FileInfo localFile, String remotePath, out String message);

        #endregion

        //---------------------------------------------------------------------------------------------
        #region Cleanup

        public void Cleanup(ICleanupHandler cleanupHandler, Func<Boolean> checkCancellation)
        {
            // Cleanup is a no-op when no keep policy is configured or when both the month and the
            // day limits are zero.
            IBackupKeepInfo keepInfo = this.Destination.Configuration.KeepInfo;
            if (keepInfo == null) return;
            if (keepInfo.KeepMonths == 0 && keepInfo.KeepDays == 0) return;

            var logger = this.Destination.Logger;
            logger.LogInfo(String.Format(Resources.Strings.CleaningDestination0, GetDestinationTextToLog(this.Destination.Text)));

            var subFolders = cleanupHandler.GetSubFolders();

            // The connection is opened once for the whole pass. The nested DoRemoteAction and
            // DoRemoteFunction calls then see it active and leave it open, and it is closed again
            // only if it was closed on entry.
            var connection = this.Destination.Connection;
            var destinationConnectionActive = connection.IsActive;
            if (!destinationConnectionActive)
                connection.IsActive = true;
            try
            {
                foreach (String subFolder in subFolders)
                {
                    logger.LogDebug(String.Format(Resources.Strings.CleaningSubfolder0, subFolder));
                    this.Cleanup(cleanupHandler, checkCancellation, subFolder);
                }

                // The root folder is handled after the subfolders, and only when the handler asks
                // for it; the empty string here stands for the root itself.
                if (cleanupHandler.IsRootCleanup)
                {
                    logger.LogDebug(Resources.Strings.CleaningDestinationFolder);
                    this.Cleanup(cleanupHandler, checkCancellation, String.Empty);
                }

                this.AfterCleanup(cleanupHandler, checkCancellation);
            }
            finally
            {
                if (!destinationConnectionActive)
                    connection.IsActive = false;
            }
        }

        /// <summary>
        /// Handles one folder in two passes over a single search result. First it deletes the
        /// entries the handler selects under the keep policy, stopping as soon as checkCancellation
        /// returns true. Then it deletes temporary files older than KeepTemporaryFilesInHours; this
        /// second pass does not check for cancellation.
        /// </summary>
        private void Cleanup(ICleanupHandler cleanupHandler, Func<Boolean> checkCancellation, String path)
        {
            // A missing folder is skipped silently rather than treated as an error.
            if (!IsFolderExists(path)) return;
            var rootSearchResult = Search(path, String.Empty);
            if (rootSearchResult != null)
            {
                var forDeleteIEnumerable = cleanupHandler.SelectToDelete(rootSearchResult, this.Destination.Configuration.KeepInfo);
                if (forDeleteIEnumerable != null)
                    foreach (var fileForDelete in forDeleteIEnumerable)
                    {
                        if (checkCancellation())
                            break;
                        var pathToDelete = this.CombinePaths(path, fileForDelete.Name);
                        this.DeleteFile(pathToDelete);
                    }

                // Each backup extension is mapped to its temporary-file ending, so the second pass
                // matches only leftovers of interrupted uploads, not finished backups.
                var extensions = cleanupHandler.BackupExtensions.Select(this.GetTemporaryFileExtansion).ToList();
                {
                    var now = DateTime.Now;
                    foreach(var file in rootSearchResult)
                    {
                        if(file.Type == FileType.File && this.IsFileExtension(file.Name, extensions))
                        {
                            if (file.Attributes.UpdatedDateTime != null)
                            {
                                DateTime fileTime = file.Attributes.UpdatedDateTime.Value;
                                // With KeepTemporaryFilesInHours = 24, a temp file last written at
                                // 10:00 is kept until 10:00 the next day; at 11:00 the next day,
                                // 10:00 + 24h < now, so it is deleted. Files with no update time
                                // are never removed here.
                                if (fileTime.AddHours(cleanupHandler.KeepTemporaryFilesInHours) < now)
                                {
                                    var pathToDelete = this.CombinePaths(path, file.Name);
                                    this.DeleteFile(pathToDelete);
                                }
                            }
                        }
                    }
                }
            }
        }

        protected virtual void AfterCleanup(ICleanupHandler cleanupHandler, Func<Boolean> checkCancellation)
        {
        }

        private Boolean IsFileExtension(String fileName, IEnumerable<String> extensions)
        {
            if (String.IsNullOrEmpty(fileName))
                return false;
            if (extensions == null)
                return false;

            // Empty extensions are ignored, because every name ends with the empty string and
            // would otherwise match; "db.tmp" matches ".tmp".
            return extensions.Where(ext => !String.IsNullOrEmpty(ext)).Any(fileName.EndsWith);
        }

        #endregion
        //---------------------------------------------------------------------------------------------
        #region Utilities

        protected void DoRemoteAction(
            Action<DestinationFilesBase> action,
            Action<ILogger> logAction)
        {
            // The connection is activated only if it was inactive and is switched back off in
            // finally, so nested calls inside an outer session leave the outer state alone, even
            // when the action throws.
            var connection = this.Destination.Connection;
            var destinationConnectionActive = connection.IsActive;
            if (!destinationConnectionActive)
                connection.IsActive = true;
            try
            {
                if (logAction != null)
                    logAction(this.Destination.Logger);
                this.AttemptAction(action, DestinationConnectionBase.Attempts);
            }
            finally
            {
                if (!destinationConnectionActive)
                    connection.IsActive = false;
            }
        }

        /// <summary>
        /// Each element of attempts is one try, and its value is the pause in milliseconds before
        /// the next try. With {1000, 5000}: a retryable failure on try 1 logs a warning, sleeps
        /// 1000 ms and tries again, and a failure on try 2 is rethrown. The last delay is never
        /// used, and an empty array runs the action zero times.
        /// </summary>
        protected void AttemptAction(Action<DestinationFilesBase> action, Int32[] attempts)
        {
            for (int attemptCounter = 0; attemptCounter < attempts.Length; attemptCounter++)
            {
                try
                {
                    action(this);
                }
                catch (DestinationException e)
                {
                    // Rethrows unchanged on the final try or when the exception reports that it
                    // may not be retried.
                    if ((attemptCounter >= attempts.Length - 1) || !e.CanAttempt) throw;

                    var logger = this.Destination.Logger;
                    logger.LogWarning(e);

                    Thread.Sleep(attempts[attemptCounter]);
                    logger.LogInfo(Resources.Strings.TryingActionAgain);
                    continue;
                }
                catch (Exception e)
                {
                    // Any other exception is wrapped at once and not retried; since the wrapper is
                    // thrown from a catch block, the DestinationException catch above does not see
                    // it.
                    throw new DestinationException(DestinationErrors.GeneralDestination,
                                                   Resources.Strings.GeneralDestinationError, e);
                }

                // The loop is left after the first success.
                break;
            }
        }

        /// <summary>
        /// Same connection handling as DoRemoteAction, but it returns the function's value.
        /// </summary>
        protected T DoRemoteFunction<T>(
            Func<T> function,
           Action<ILogger> logAction)
        {
            var connection = this.Destination.Connection;
            var destinationConnectionActive = connection.IsActive;
            if (!destinationConnectionActive)
                connection.IsActive = true;
            try
            {
                if (logAction != null)
                    logAction(this.Destination.Logger);
                return this.AttemptFunction<T>(function, DestinationConnectionBase.Attempts);
            }
            finally
            {
                if (!destinationConnectionActive)
                    connection.IsActive = false;
            }
        }

        /// <summary>
        /// Same retry rules as AttemptAction. With an empty attempts array the function never runs
        /// and default(T) is returned (false, or null for arrays).
        /// </summary>
        protected T AttemptFunction<T>(Func<T> func, Int32[] attempts)
        {
            T result = default(T);
            for (int attemptCounter = 0; attemptCounter < attempts.Length; attemptCounter++)
            {
                try
                {
                    result = func();
                }
                catch (DestinationException e)
                {
                    if ((attemptCounter >= attempts.Length - 1) || !e.CanAttempt) throw;

                    var logger = this.Destination.Logger;
                    logger.LogWarning(e);

                    Thread.Sleep(attempts[attemptCounter]);
                    logger.LogInfo(Resources.Strings.TryingActionAgain);
                    continue;
                }
                catch (Exception e)
                {
                    throw new DestinationException(DestinationErrors.GeneralDestination,
                                                   Resources.Strings.GeneralDestinationError, e);
                }

                break;
            }
            return result;
        }

        /// <summary>
        /// Returns the part after the last separator: "a\b\c.txt" gives "c.txt", "c.txt" gives
        /// itself, and "a\b\" gives "" because only the separator follows the last one.
        /// </summary>
        protected string ExtractFileName(String path)
        {
            if (String.IsNullOrEmpty(path)) return String.Empty;
            var pathSeparator = this.PathSeparator;
            String result;
            int index = path.LastIndexOfAny(pathSeparator);
            if (index >= 0)
            {
                var name = path.Substring(index);

                result = !String.IsNullOrEmpty(name)
                    ? new String(name.Where(x => !pathSeparator.Contains(x)).ToArray())
                    : String.Empty;
            }
            else
            {
                result = new String(path.Where(x => !pathSeparator.Contains(x)).ToArray());
            }
            if (!String.IsNullOrEmpty(result))
                result = result.Trim(pathSeparator);
            return result;
        }

        /// <summary>
        /// Returns the part before the last separator with trailing separators trimmed: "a\b\c.txt"
        /// gives "a\b", "a\\c" gives "a", and "\c.txt" or a path with no separator gives "".
        /// </summary>
        protected string ExtractFilePath(String path)
        {
            if (String.IsNullOrEmpty(path)) return String.Empty;
            var pathSeparator = this.PathSeparator;
            int index = path.LastIndexOfAny(pathSeparator);
            if (index >= 0)
            {
                var name = path.Substring(0, index);
                if (String.IsNullOrEmpty(name))
                    return String.Empty;
                name = name.TrimEnd(pathSeparator);
                return name;
            }
            return String.Empty;
        }

        /// <summary>
        /// Override hook for the text that stands for the destination in log lines; the base
        /// returns it unchanged.
        /// </summary>
        public virtual String GetDestinationTextToLog(String destinationText)
        {
            return destinationText;
        }

        /// <summary>
        /// A null MaxFileSize means no limit. An oversized file yields false and a prepared
        /// exception, which UploadFile throws before any event is raised.
        /// </summary>
        private Boolean CheckFileBeforeUpload(FileInfo localFile, out Exception exception)
        {
            long? maxFileSize = this.Destination.Configuration.ConfigurationInfo.MaxFileSize;

            exception = null;

            if (maxFileSize != null && localFile.Length > maxFileSize.Value)
            {
                String destinationName = this.Destination.Name;

                // Both sizes are reported in whole KiB by integer division, e.g. 1,500,000 bytes
                // shows as 1464.
                String message = String.Format(Resources.Strings.FileLengthLimitAPIMessage, destinationName, maxFileSize.Value / 1024, localFile.Length / 1024);

                exception = new DestinationException(MessageCodes.FilePartialsError, message);
            }

            return exception == null;
        }

        /// <summary>
        /// Turns a wildcard mask into an anchored, case-insensitive regex: "*.zip" becomes
        /// "^.*[.]zip$", so "A.ZIP" matches and "a.zip.tmp" does not; "?" stands for exactly one
        /// character.
        /// </summary>
        protected static Boolean FitsMask(String fileName, String fileMask)
        {
            var pattern = '^' + fileMask.Replace(".", "[.]").Replace("*", ".*").Replace("?", ".") + '$';
            var re = new Regex(pattern, RegexOptions.IgnoreCase);
            return re.IsMatch(fileName);
        }
        #endregion
    }
}
