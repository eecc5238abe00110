using System;
using System.IO;
using System.Linq;

using Dart.PowerTCP.Ftp;
using Net.Tortevik.Destination.Core;
using Renci.SshNet;
using Renci.SshNet.Common;

namespace Net.Tortevik.Destination.FTP
{
    /// <summary>
    /// Files of an FTP, FTPS or SFTP destination. Paths use '/' and are relative to the folder of
    /// the configuration: for FTP and FTPS the folder of the Uri, made current when the connection
    /// opens; for SFTP the Path. FTP and FTPS go through the connection's FtpClient, SFTP through its
    /// SftpClient. A file larger than PartLength is sent in parts of that size, and an attempt after a
    /// failed part continues the file from what the server holds.
    /// </summary>
    public class FtpDestinationFiles : DestinationFilesBase
    {
        /// <summary>
        /// The remote file whose upload stopped at a failed part; the next attempt resumes it.
        /// </summary>
        private string _resumePath;

        public FtpDestinationFiles(IBackupDestination destination)
            : base(destination)
        {
        }

        protected override char[] DoGetPathSeparator()
        {
            return new[] { '/' };
        }

        protected override Boolean DoIsFolderExists(String path)
        {
            try
            {
                if (IsSftp)
                {
                    var client = Connection.SftpClient;
                    var sftpPath = GetSftpPath(path);
                    // Exists is also true for a file, so the attribute check makes a file under
                    // that name count as no folder.
                    return client.Exists(sftpPath) && client.GetAttributes(sftpPath).IsDirectory;
                }
                // The root is the folder the connection made current.
                if (String.IsNullOrEmpty(path.Trim('/')))
                {
                    return true;
                }
                // The parent folder is listed and the name matched exactly, case included.
                var entry = FindEntry(path);
                return entry != null && entry.IsDirectory;
            }
            catch (Exception e)
            {
                throw CreateException(MessageCodes.FolderExistsError, e);
            }
        }

        protected override Boolean DoIsFileExists(String path)
        {
            try
            {
                if (IsSftp)
                {
                    var client = Connection.SftpClient;
                    var sftpPath = GetSftpPath(path);
                    return client.Exists(sftpPath) && client.GetAttributes(sftpPath).IsRegularFile;
                }
                var entry = FindEntry(path);
                return entry != null && !entry.IsDirectory;
            }
            catch (Exception e)
            {
                throw CreateException(MessageCodes.FileExistsError, e);
            }
        }

        protected override void DoCreateFolder(String path)
        {
            try
            {
                if (IsSftp)
                {
                    Connection.SftpClient.CreateDirectory(GetSftpPath(path));
                }
                else
                {
                    // The path is sent relative to the folder made current when the connection
                    // opened.
                    Connection.FtpClient.SendCommand("MKD " + path);
                }
            }
            catch (Exception e)
            {
                throw CreateException(MessageCodes.CreateFolderError, e);
            }
        }

        protected override void DoUploadFile(FileInfo localFile, String remotePath)
        {
            var configuration = Configuration;
            var logger = Destination.Logger;
            // With safe upload the file is written under its temporary name and renamed when
            // complete, so a broken upload never leaves a file under the backup's own name.
            string targetPath = UseSafeUpload ? GetTemporaryFileName(remotePath) : remotePath;
            // A null or zero PartLength sends every file whole.
            long partLength = configuration.PartLength ?? 0;

            try
            {
                // A missing SFTP base folder fails before any byte is sent, marked as not worth
                // another attempt.
                if (IsSftp && !String.IsNullOrEmpty(configuration.Path) && !Connection.SftpClient.Exists(configuration.Path))
                {
                    throw new DestinationException(MessageCodes.PrepareDestinationError, String.Format(LocalStrings.Folder0NotExistsMessage, configuration.Path), null, false);
                }

                using (var stream = localFile.OpenRead())
                {
                    // Parts are used only when the file is strictly longer than one part; a file
                    // exactly PartLength long goes whole.
                    if (partLength > 0 && localFile.Length > partLength)
                    {
                        logger.LogInfo(String.Format(LocalStrings.UploadingFileByParts0, localFile.Name));
                        long position = 0;
                        // Resuming applies only to the same target whose part failed last; any
                        // other file starts at 0.
                        if (_resumePath == targetPath)
                        {
                            // The remote length may be any byte offset, not only a part boundary.
                            // Missing (-1) or longer than the local file restarts at 0. Example:
                            // with PartLength 100 and a 250-byte file, if the part 200–250 failed
                            // after 200 bytes were stored, the next attempt sends bytes 200–250
                            // only.
                            position = GetRemoteLength(targetPath);
                            if (position < 0 || position > localFile.Length)
                            {
                                position = 0;
                            }
                        }
                        while (position < localFile.Length)
                        {
                            // Only the last part can be shorter. Example: 250 bytes with
                            // PartLength 100 gives 0–100, 100–200 and 200–250.
                            long to = Math.Min(position + partLength, localFile.Length);
                            logger.LogInfo(String.Format(LocalStrings.UploadingPartFrom0To1, position, to));
                            try
                            {
                                var part = new byte[to - position];
                                // Set for every part because a resumed upload starts mid-file.
                                stream.Position = position;
                                int read = 0;
                                // Stream.Read may return fewer bytes than asked, so it is called
                                // until the part is full.
                                while (read < part.Length)
                                {
                                    read += stream.Read(part, read, part.Length - read);
                                }
                                UploadPart(part, targetPath, position);
                            }
                            catch (Exception e)
                            {
                                logger.LogWarning(String.Format(LocalStrings.UploadingPartFrom0To1Error, position, to), e);
                                // The target is remembered for the next attempt. The bare throw
                                // keeps the original exception for the outer handler.
                                _resumePath = targetPath;
                                throw;
                            }
                            position = to;
                        }
                        // A finished upload clears the resume mark, so a later upload of the same
                        // name starts from 0.
                        _resumePath = null;
                    }
                    else
                    {
                        logger.LogInfo(String.Format(LocalStrings.UploadingWholeFile0, localFile.Name));
                        if (IsSftp)
                        {
                            Connection.SftpClient.UploadFile(stream, GetSftpPath(targetPath), true);
                        }
                        else
                        {
                            Connection.FtpClient.Put(stream, targetPath, 0);
                        }
                    }
                }

                // Differs only when safe upload chose a temporary name.
                if (targetPath != remotePath)
                {
                    Rename(targetPath, remotePath);
                }
            }
            catch (DestinationException)
            {
                // Passed through unchanged so its own code and retry flag survive, for example the
                // missing-folder error above.
                throw;
            }
            catch (Exception e)
            {
                throw CreateException(MessageCodes.UploadFileError, e);
            }
        }

        protected override void DoDeleteFile(String remotePath)
        {
            try
            {
                if (IsSftp)
                {
                    Connection.SftpClient.DeleteFile(GetSftpPath(remotePath));
                }
                else
                {
                    Connection.FtpClient.SendCommand("DELE " + remotePath);
                }
            }
            catch (Exception e)
            {
                throw CreateException(MessageCodes.DeleteFileError, e);
            }
        }

        protected override IRemoteFileInfo[] DoSearch(String path, String searchPattern)
        {
            try
            {
                IRemoteFileInfo[] files;
                if (IsSftp)
                {
                    // SFTP listings include "." and "..", which are not entries of the folder.
                    files = Connection.SftpClient.ListDirectory(GetSftpPath(path))
                        .Where(x => x.Name != "." && x.Name != "..")
                        .Select(x => CreateFileInfo(path, x.Name, x.IsDirectory, x.LastWriteTime))
                        .ToArray();
                }
                else
                {
                    files = Connection.FtpClient.List(path)
                        .Select(x => CreateFileInfo(path, x.Name, x.IsDirectory, x.Date))
                        .ToArray();
                }
                // An empty pattern selects every entry.
                return String.IsNullOrEmpty(searchPattern)
                    ? files
                    : files.Where(x => FitsMask(x.Name, searchPattern)).ToArray();
            }
            catch (Exception e)
            {
                throw CreateException(MessageCodes.SearchFilesError, e);
            }
        }

        protected override Boolean DoVerifyFile(FileInfo localFile, String remotePath, out String message)
        {
            try
            {
                // Verification compares only the byte length, not the content.
                long remoteLength = GetRemoteLength(remotePath);
                bool result = remoteLength == localFile.Length;
                message = result ? String.Empty : String.Format(LocalStrings.FilesSizeNotEqualsMessage, remoteLength, localFile.Length);
                return result;
            }
            catch (Exception e)
            {
                throw CreateException(MessageCodes.VerifyFilesError, e);
            }
        }

        //---------------------------------------------------------------------------------------------
        #region Utilities

        private FtpDestinationConfiguration Configuration
        {
            get { return Destination.Configuration as FtpDestinationConfiguration; }
        }

        private FtpDestinationConnection Connection
        {
            get { return Destination.Connection as FtpDestinationConnection; }
        }

        private bool IsSftp
        {
            get { return Configuration.Protocol == FtpProtocol.Sftp; }
        }

        private string GetSftpPath(string path)
        {
            string folder = Configuration.Path;
            // Without a Path, SFTP paths are relative to ".", the folder the server starts the
            // session in.
            return CombinePaths(String.IsNullOrEmpty(folder) ? "." : folder, path);
        }

        /// <summary>
        /// Finds a file or folder in the listing of its parent folder; null when either is missing.
        /// </summary>
        private ListEntry FindEntry(string path)
        {
            string name = ExtractFileName(path);
            try
            {
                return Connection.FtpClient.List(ExtractFilePath(path)).FirstOrDefault(x => x.Name == name);
            }
            catch (ProtocolException e)
            {
                // 550 here means the parent folder is missing, which counts as not found; other
                // errors propagate.
                if (e.Message.Contains("Response: 550"))
                {
                    return null;
                }
                throw;
            }
        }

        /// <summary>
        /// The length of a remote file, -1 when there is no such file.
        /// </summary>
        private long GetRemoteLength(string path)
        {
            if (IsSftp)
            {
                var client = Connection.SftpClient;
                var sftpPath = GetSftpPath(path);
                return client.Exists(sftpPath) ? client.GetAttributes(sftpPath).Size : -1;
            }
            var entry = FindEntry(path);
            // A folder under that name counts as no file: -1.
            return entry != null && !entry.IsDirectory ? entry.Size : -1;
        }

        /// <summary>
        /// Writes a part at its position: the first part starts the file anew, a later one continues it.
        /// </summary>
        private void UploadPart(byte[] part, string path, long position)
        {
            if (IsSftp)
            {
                // The first part creates or truncates the file. Later parts open the existing file
                // and seek, so earlier bytes stay.
                using (var remote = Connection.SftpClient.Open(GetSftpPath(path), position == 0 ? FileMode.Create : FileMode.Open, FileAccess.Write))
                {
                    remote.Seek(position, SeekOrigin.Begin);
                    remote.Write(part, 0, part.Length);
                }
            }
            else
            {
                // The position is the offset where Put continues the remote file.
                Connection.FtpClient.Put(new MemoryStream(part), path, position);
            }
        }

        private void Rename(string fromPath, string toPath)
        {
            if (IsSftp)
            {
                var client = Connection.SftpClient;
                var sftpPath = GetSftpPath(toPath);
                // An SFTP rename does not replace an existing file.
                if (client.Exists(sftpPath))
                {
                    client.DeleteFile(sftpPath);
                }
                client.RenameFile(GetSftpPath(fromPath), sftpPath);
            }
            else
            {
                var ftp = Connection.FtpClient;
                // RNTO must directly follow RNFR on the same control connection.
                ftp.SendCommand("RNFR " + fromPath);
                ftp.SendCommand("RNTO " + toPath);
            }
        }

        private static IRemoteFileInfo CreateFileInfo(string path, string name, bool isDirectory, DateTime updated)
        {
            // DateTime.MinValue from a listing is stored as a null date.
            return new DefaultRemoteFileInfo
            {
                Path = path,
                Name = name,
                Type = isDirectory ? Core.FileType.Folder : Core.FileType.File,
                Attributes = new DefaultRemoteFileAttributes
                {
                    UpdatedDateTime = updated == DateTime.MinValue ? (DateTime?)null : updated
                }
            };
        }

        /// <summary>
        /// A missing file or folder, local or remote, or a refused right, stays so on another
        /// attempt, as the connection treats a 550 reply.
        /// </summary>
        private static DestinationException CreateException(int code, Exception e)
        {
            // Matches the same "Response: 550" reply text that the connection tests.
            bool canAttempt = !(e.Message.Contains("Response: 550") || e is SftpPathNotFoundException || e is SftpPermissionDeniedException || e is FileNotFoundException);
            return new DestinationException(code, LocalStrings.FtpDestinationExceptionMessage, e, canAttempt);
        }

        #endregion
    }
}
