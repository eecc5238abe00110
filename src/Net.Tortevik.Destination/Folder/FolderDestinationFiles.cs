/*
 * Implements the destination primitives for a file-system folder through System.IO, resolving
 * every relative remote path against the Path of the FolderDestinationConfiguration. Each
 * primitive turns UnauthorizedAccessException into a DestinationException with a connection-error
 * code and a trailing false argument. It turns any other exception into a DestinationException
 * with an operation-specific code, which the base retry loop then handles. Upload and verification
 * both treat a target that resolves to the source file itself as already done.
 */
using System;
using System.IO;

using Net.Tortevik.Destination.Core;

namespace Net.Tortevik.Destination.Folder
{
    public class FolderDestinationFiles : DestinationFilesBase
    {
        public FolderDestinationFiles(IBackupDestination destination)
            : base(destination)
        {
        }

        /// <summary>
        /// Only the backslash is recognized, so CombinePaths and the trimming in DeleteFile treat
        /// forward slashes as ordinary characters.
        /// </summary>
        protected override char[] DoGetPathSeparator()
        {
            return new[] { '\\' };
        }

        /// <summary>
        /// An empty path combines to the configured root itself, which is how the base Cleanup
        /// checks the root folder.
        /// </summary>
        protected override Boolean DoIsFolderExists(String path)
        {
            var localPath = this.CombinePaths(this.GetPath(), path);

            try
            {
                return Directory.Exists(localPath);
            }
            catch (UnauthorizedAccessException e)
            {
                // Access-denied errors get the connection-error code and pass false as the final
                // argument, which the generic wrapping below does not.
                throw new DestinationException(DestinationErrors.FolderDestinationConnectionError, LocalStrings.UnauthorizedAccessExceptionMessage, e, false);
            }
            catch (Exception e)
            {
                throw new DestinationException(DestinationErrors.FolderDestinationFolderExists, LocalStrings.FolderDestinationExceptionMessage, e);
            }
        }

        protected override Boolean DoIsFileExists(String path)
        {
            var localPath = this.CombinePaths(this.GetPath(), path);

            try
            {
                return File.Exists(localPath);
            }
            catch (UnauthorizedAccessException e)
            {
                throw new DestinationException(DestinationErrors.FolderDestinationConnectionError, LocalStrings.UnauthorizedAccessExceptionMessage, e, false);
            }
            catch (Exception e)
            {
                throw new DestinationException(DestinationErrors.FolderDestinationFileExists, LocalStrings.FolderDestinationExceptionMessage, e);
            }
        }

        protected override void DoCreateFolder(String path)
        {
            var localPath = this.CombinePaths(this.GetPath(), path);

            try
            {
                Directory.CreateDirectory(localPath);
            }
            catch (UnauthorizedAccessException e)
            {
                throw new DestinationException(DestinationErrors.FolderDestinationConnectionError, LocalStrings.UnauthorizedAccessExceptionMessage, e, false);
            }
            catch (Exception e)
            {
                throw new DestinationException(DestinationErrors.FolderCreation, LocalStrings.FolderDestinationExceptionMessage, e);
            }
        }

        /// <summary>
        /// Compares fully resolved paths without regard to case, so uploading a file that already
        /// sits at its target inside the folder is logged and skipped by UploadFile.
        /// </summary>
        protected override bool IsFileOnDestination(FileInfo fileInfo, string remotePath)
        {
            var directoryPath = this.GetPath();

            var combinedPath = Path.Combine(directoryPath, remotePath);

            var remoteFi = new FileInfo(combinedPath);

            return fileInfo.FullName.Equals(remoteFi.FullName, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// An unset folder path is raised inside the try, so it reaches the caller wrapped as a
        /// copy error rather than as a bare InvalidOperationException.
        /// </summary>
        protected override void DoUploadFile(FileInfo localFile, String remotePath)
        {
            var directoryPath = this.GetPath();

            try
            {
                if (String.IsNullOrEmpty(directoryPath))
                    throw new InvalidOperationException(LocalStrings.PathNotSpecifiedMessage);

                var combinedPath = this.CombinePaths(directoryPath, remotePath);

                var remoteFi = new FileInfo(combinedPath);

                // Copying a file onto itself is skipped, since the target already holds the
                // content.
                if (remoteFi.FullName.Equals(localFile.FullName, StringComparison.InvariantCultureIgnoreCase))
                {
                    return;
                }

                // The copy overwrites an existing file with the same name.
                localFile.CopyTo(remoteFi.FullName, true);
            }
            catch (UnauthorizedAccessException e)
            {
                throw new DestinationException(DestinationErrors.FolderDestinationConnectionError, LocalStrings.UnauthorizedAccessExceptionMessage, e, false);
            }
            catch (Exception e)
            {
                throw new DestinationException(MessageCodes.CopyFileError, LocalStrings.DestinationErrorMessage, e);
            }
        }

        /// <summary>
        /// FileInfo.Delete does not throw when the file is missing, so deleting an already removed
        /// file succeeds quietly.
        /// </summary>
        protected override void DoDeleteFile(String remotePath)
        {
            var directoryPath = this.GetPath();

            try
            {
                if (String.IsNullOrEmpty(directoryPath))
                    throw new InvalidOperationException(LocalStrings.PathNotSpecifiedMessage);

                var fi = new FileInfo(this.CombinePaths(directoryPath, remotePath));

                fi.Delete();
            }
            catch (UnauthorizedAccessException e)
            {
                throw new DestinationException(DestinationErrors.FolderDestinationConnectionError, LocalStrings.UnauthorizedAccessExceptionMessage, e, false);
            }
            catch (Exception e)
            {
                throw new DestinationException(DestinationErrors.FolderDestinationDeletion, LocalStrings.DestinationErrorMessage, e);
            }
        }

        /// <summary>
        /// Lists only files directly in the folder, not subdirectories, so every entry comes back
        /// with the File type. An empty search pattern lists everything.
        /// </summary>
        protected override IRemoteFileInfo[] DoSearch(String path, String searchPattern)
        {
            var directoryPath = String.IsNullOrEmpty(path) ? GetPath() : Path.Combine(GetPath(), path);

            IRemoteFileInfo[] result;

            try
            {
                // The configured folder must be set; a subfolder alone would be read from the
                // working directory.
                if (String.IsNullOrEmpty(GetPath()))
                    throw new InvalidOperationException(LocalStrings.PathNotSpecifiedMessage);

                String[] files = String.IsNullOrEmpty(searchPattern) ? Directory.GetFiles(directoryPath) : Directory.GetFiles(directoryPath, searchPattern);

                result = new IRemoteFileInfo[files.Length];

                for (Int32 counter = 0; counter < files.Length; counter++)
                {
                    result[counter] = this.ConvertFile(new FileInfo(files[counter]));
                }
            }
            catch (UnauthorizedAccessException e)
            {
                throw new DestinationException(DestinationErrors.FolderDestinationConnectionError, LocalStrings.UnauthorizedAccessExceptionMessage, e, false);
            }
            catch (Exception e)
            {
                throw new DestinationException(DestinationErrors.FolderDestinationDeleteOld, LocalStrings.DestinationErrorMessage, e);
            }

            return result;
        }

        /// <summary>
        /// LastWriteTime becomes the update time that Cleanup uses to age temporary files.
        /// </summary>
        private IRemoteFileInfo ConvertFile(FileInfo fileInfo)
        {
            return new DefaultRemoteFileInfo
            {
                Path = fileInfo.DirectoryName,
                Name = fileInfo.Name,
                Type = FileType.File,
                Attributes = new DefaultRemoteFileAttributes
                {
                    CreatedDateTime = fileInfo.CreationTime,
                    UpdatedDateTime = fileInfo.LastWriteTime
                }
            };
        }

        /// <summary>
        /// Verification compares byte lengths only: a 2048-byte local file against a 1024-byte
        /// remote copy returns false with a message naming both sizes. A target that resolves to
        /// the local file itself passes at once.
        /// </summary>
        protected override Boolean DoVerifyFile(FileInfo localFile, String remotePath, out String message)
        {
            Boolean result;
            var directoryPath = this.GetPath();

            try
            {
                if (String.IsNullOrEmpty(directoryPath))
                    throw new InvalidOperationException(LocalStrings.PathNotSpecifiedMessage);

                var fullRemotePath = Path.Combine(directoryPath, remotePath);

                var remoteFi = new FileInfo(fullRemotePath);

                if (localFile.FullName.Equals(remoteFi.FullName, StringComparison.InvariantCultureIgnoreCase))
                {
                    message = String.Empty;
                    return true;
                }

                result = (localFile.Length == remoteFi.Length);

                message = result ? String.Empty : String.Format(LocalStrings.FilesSizeNotEqualsMessage, remoteFi.Name, remoteFi.Length, localFile.Length);
            }
            catch (UnauthorizedAccessException e)
            {
                throw new DestinationException(DestinationErrors.FolderDestinationConnectionError, LocalStrings.UnauthorizedAccessExceptionMessage, e, false);
            }
            catch (Exception e)
            {
                throw new DestinationException(DestinationErrors.FolderDestinationVerification, LocalStrings.DestinationErrorMessage, e);
            }
            return result;
        }

        //---------------------------------------------------------------------------------------------
        #region Utilities
        private String GetPath()
        {
            // The cast assumes the destination's configuration is a
            // FolderDestinationConfiguration; each primitive reads the path again on every call,
            // so it picks up the configuration's current value.
            var thisConfiguration = this.Destination.Configuration as FolderDestinationConfiguration;
            return thisConfiguration.Path;
        }
        #endregion
    }
}
