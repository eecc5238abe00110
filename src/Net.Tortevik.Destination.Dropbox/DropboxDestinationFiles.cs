/*
 * Maps the host's file operations onto Dropbox calls through the DropboxTemplate of the
 * destination's open connection, so the connection must be open first. Every relative path goes
 * through ToDropboxPath, which places it under the configured folder. Every library failure is
 * rethrown as a DestinationException with a message code for that operation. Existence checks,
 * deletion, search and verification all start from a metadata lookup and tell files from folders
 * by the entry's IsDirectory flag.
 */
using System;
using System.IO;
using System.Linq;
using Net.Tortevik.Destination.Core;
using Net.Tortevik.Destination.Dropbox.Resources;
using Spring.Social.Dropbox.Api;
using Spring.Social.Dropbox.Api.Impl;

namespace Net.Tortevik.Destination.Dropbox
{
    /// <summary>
    /// Implementation of Dropbox storage access functions; paths are relative to the configured
    /// folder on the Dropbox.
    /// </summary>
    public class DropboxDestinationFiles : DestinationFilesBase
    {
        /// <summary>
        /// Both separators are accepted when splitting paths; PathSeparators[0] ('/') is the one
        /// the Dropbox uses.
        /// </summary>
        private static readonly char[] PathSeparators = new[] { '/', '\\' };

        public DropboxDestinationFiles(IBackupDestination destination)
            : base(destination)
        {
        }

        protected override char[] DoGetPathSeparator()
        {
            return PathSeparators;
        }

        /// <summary>
        /// The Dropbox path of a path under the configured folder: with Path "Backups", "a\b.zip"
        /// gives "/Backups/a/b.zip" and an empty path the folder itself.
        /// </summary>
        private string ToDropboxPath(string path)
        {
            var configuration = (DropboxDestinationConfiguration)Destination.Configuration;
            // Empty nodes from leading, trailing or doubled separators are dropped, so a Path of
            // "/Backups//" and one of "Backups" give the same result.
            var nodes = (configuration.Path ?? string.Empty).Split(PathSeparators)
                .Concat((path ?? string.Empty).Split(PathSeparators))
                .Where(x => !string.IsNullOrEmpty(x));
            // With no nodes left, the result is "/" alone, the Dropbox root.
            return PathSeparators[0] + string.Join(PathSeparators[0].ToString(), nodes);
        }

        protected DropboxTemplate Template
        {
            // The template is read from the current connection on each use; it is null before
            // OpenConnection and after CloseConnection.
            get { return ((DropboxDestinationConnection)Destination.Connection).Template; }
        }

        protected override bool DoIsFolderExists(string path)
        {
            // An empty path means the configured folder itself, which always counts as existing.
            if (string.IsNullOrEmpty(path))
            {
                return true;
            }
            Entry entry;
            try
            {
                entry = Template.GetMetadata(ToDropboxPath(path));
            }
            catch (Exception ex)
            {
                throw new DestinationException(MessageCodes.FolderExistsError, LocalStrings.DropboxDestinationException, ex);
            }
            // A null entry counts as missing, and a file at the path yields false rather than an
            // error.
            return entry != null && entry.IsDirectory;
        }

        protected override bool DoIsFileExists(string path)
        {
            Entry entry;
            try
            {
                entry = Template.GetMetadata(ToDropboxPath(path));
            }
            catch (Exception ex)
            {
                throw new DestinationException(MessageCodes.FileExistsError, LocalStrings.DropboxDestinationException, ex);
            }
            // A folder at the path yields false, just as a missing entry does.
            return entry != null && !entry.IsDirectory;
        }

        protected override void DoCreateFolder(string path)
        {
            try
            {
                // An empty path names the configured folder itself, so there is nothing to create.
                if (!string.IsNullOrEmpty(path))
                {
                    Template.CreateFolder(ToDropboxPath(path));
                }
            }
            catch (Exception ex)
            {
                throw new DestinationException(MessageCodes.CreateFolderError, LocalStrings.DropboxDestinationException, ex);
            }
        }

        /// <summary>
        /// The Dropbox creates the folders along the remote path itself.
        /// </summary>
        protected override void DoUploadFile(FileInfo localFile, string remotePath)
        {
            try
            {
                Template.UploadFile(localFile, ToDropboxPath(remotePath));
            }
            catch (Exception ex)
            {
                throw new DestinationException(MessageCodes.UploadFileError, LocalStrings.DropboxDestinationException, ex);
            }
        }

        /// <summary>
        /// Deleting a file that does not exist is a no-op rather than an error.
        /// </summary>
        protected override void DoDeleteFile(string remotePath)
        {
            try
            {
                var dropboxPath = ToDropboxPath(remotePath);
                // The lookup first confirms that the path names a file, so a folder of the same
                // name is never deleted.
                var entry = Template.GetMetadata(dropboxPath);
                if (entry != null && !entry.IsDirectory)
                {
                    Template.Delete(dropboxPath);
                }
            }
            catch (Exception ex)
            {
                throw new DestinationException(MessageCodes.DeleteFileError, LocalStrings.DropboxDestinationException, ex);
            }
        }

        protected override IRemoteFileInfo[] DoSearch(string path, string searchPattern)
        {
            try
            {
                // An empty path lists the configured folder itself, since ToDropboxPath maps it
                // there.
                var entry = Template.GetMetadata(ToDropboxPath(path));
                if (entry == null || !entry.IsDirectory)
                {
                    // A missing path, or one that names a file, yields an empty array rather than
                    // an error.
                    return new IRemoteFileInfo[0];
                }
                // The entry's Contents are filtered by name with the base mask match, and both
                // files and folders are kept; a null or empty pattern keeps every item.
                return entry.Contents
                    .Where(x => string.IsNullOrEmpty(searchPattern) || FitsMask(x.Name, searchPattern))
                    .Select(ToRemoteFileInfo)
                    .ToArray();
            }
            catch (Exception ex)
            {
                throw new DestinationException(MessageCodes.SearchFilesError, LocalStrings.DropboxDestinationException, ex);
            }
        }

        protected override bool DoVerifyFile(FileInfo localFile, string remotePath, out string message)
        {
            try
            {
                var entry = Template.GetMetadata(ToDropboxPath(remotePath));
                if (entry == null || entry.IsDirectory)
                {
                    message = string.Format(LocalStrings.ErrorFile0NotFound, remotePath);
                    return false;
                }
                // Only sizes are compared. A remote file with the same byte count as the local one
                // passes without its content being read.
                if (entry.Bytes != localFile.Length)
                {
                    message = string.Format(LocalStrings.ErrorMessageFileSize0NotEquals1, remotePath, localFile.Name);
                    return false;
                }
            }
            catch (Exception ex)
            {
                throw new DestinationException(MessageCodes.VerifyFilesError, LocalStrings.DropboxDestinationException, ex);
            }
            // On success the message is empty rather than null.
            message = string.Empty;
            return true;
        }

        public override string GetDestinationTextToLog(string destinationText)
        {
            // The destination's Name prefixes the text, so "/Backups" is logged as
            // "Dropbox:/Backups".
            return string.Format("{0}:{1}", Destination.Name, destinationText);
        }

        /// <summary>
        /// Path receives the Dropbox path of the item's folder.
        /// </summary>
        private static IRemoteFileInfo ToRemoteFileInfo(Entry entry)
        {
            // For "/Backups/a.zip" the last '/' is at index 8, giving "/Backups". For "/a.zip" the
            // index is 0, and a missing separator gives -1; both give the root "/".
            var index = entry.Path.LastIndexOf(PathSeparators[0]);
            return new DefaultRemoteFileInfo
            {
                Name = entry.Name,
                Path = index > 0 ? entry.Path.Substring(0, index) : PathSeparators[0].ToString(),
                Type = entry.IsDirectory ? FileType.Folder : FileType.File,
                Attributes = new DefaultRemoteFileAttributes
                {
                    UpdatedDateTime = entry.ModifiedDate
                }
            };
        }
    }
}
