/*
 * Maps paths given relative to a Box.com backup folder onto BoxExplorer calls, for existence
 * checks, folder creation, upload, deletion, search and upload verification. Exceptions raised
 * inside these operations are wrapped in a DestinationException with a code for that operation.
 * The backup folder is resolved whenever the destination's connection connects, and right away in
 * the constructor if the connection is already active. Its id and configured path are saved as
 * common extended data, so a later connect can reuse the id. The explorer is built lazily from the
 * connection's provider, and a disconnect clears both it and the backup folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Net.Tortevik.Destination.Boxcom.Business;
using Net.Tortevik.Destination.Boxcom.Resources;
using Net.Tortevik.Destination.Core;

namespace Net.Tortevik.Destination.Boxcom {

    /// <summary>
    /// Implementation of Box.com storage access functions
    /// </summary>
    public class BoxcomDestinationFiles : DestinationFilesBase {
        /// <summary>
        /// Paths are split on both '/' and '\\', so "a/b\\c" yields the nodes a, b and c. Index 0
        /// ('/') is the separator used when folder names are joined back together in
        /// OnConnectionConnected.
        /// </summary>
        private static readonly char[] PathSeparators = new[] {'/', '\\'};

        /// <summary>
        /// Name of common extended data to save backup folder
        /// </summary>
        private const string BackupPathExtData = "Files.BackupPath";
        /// <summary>
        /// Name of common extended data to save backup folder id
        /// </summary>
        private const string BackupFolderIdExtData = "Files.RootFolderId";

        /// <summary>
        /// Volatile so that the unlocked first check in the Explorer getter sees an instance
        /// published by another thread. _syncRoot guards both its creation and its replacement.
        /// </summary>
        private volatile BoxExplorer _explorer;
        private readonly object _syncRoot;

        /// <summary>
        /// Normal constructor
        /// </summary>
        /// <param name="destination">Parent backup destination</param>
        public BoxcomDestinationFiles(IBackupDestination destination)
            : base(destination) {
            // The lock object must exist before the handler can run below, because
            // OnConnectionConnected reads Explorer, and Explorer locks on it.
            _syncRoot = new object();
            destination.Connection.OnConnect += OnConnectionConnected;
            destination.Connection.OnDisconnect += OnConnectionDisconnected;
            // With an already active connection, the backup folder is resolved here rather than
            // waiting for an OnConnect event.
            if (destination.Connection.IsActive) {
                OnConnectionConnected(destination.Connection, EventArgs.Empty);
            }
        }

        protected override char[] DoGetPathSeparator() {
            return PathSeparators;
        }

        /// <summary>
        /// Check if folder is exists
        /// </summary>
        /// <param name="path">Path to check</param>
        /// <returns>True if folder is exists, else - false</returns>
        protected override bool DoIsFolderExists(string path) {
            // An empty path means the backup folder itself, which counts as existing without a
            // server call.
            if (string.IsNullOrEmpty(path)) {
                return true;
            }
            BoxFolderMiniInfo folderInfo;
            try {
                var nodes = path.Split(PathSeparators);
                // The nodes are resolved starting from the backup folder; a null result is
                // reported as a missing folder.
                folderInfo = Explorer.RequestFolderMini(BackupFolderInfo, nodes);
            } 
            catch (Exception ex) {
                throw new DestinationException(MessageCodes.FolderExistsError, LocalStrings.BoxDestinationException, ex);
            }
            return folderInfo != null;
        }

        /// <summary>
        /// Check if file is exists
        /// </summary>
        /// <param name="path">Path to check</param>
        /// <returns>True if file is exists, else - false</returns>
        protected override bool DoIsFileExists(string path) {
            BoxItemMiniInfo itemInfo;
            try {
                BoxFolderMiniInfo folderInfo;
                var folder = ExtractFilePath(path);
                // A bare name such as "backup.zip" is looked up directly in the backup folder.
                if (string.IsNullOrEmpty(folder)) {
                    folderInfo = BackupFolderInfo;
                } else {
                    var nodes = folder.Split(PathSeparators);
                    folderInfo = Explorer.RequestFolderMini(BackupFolderInfo, nodes);
                }
                // A missing parent folder answers false without querying for the file.
                if (folderInfo == null) {
                    return false;
                }

                var fileName = ExtractFileName(path);
                // Only children of type "file" match, so a folder with the same name gives false.
                itemInfo = Explorer.RequestSubItemMini(folderInfo, "file", fileName);
            }
            catch (Exception ex) {
                throw new DestinationException(MessageCodes.FileExistsError, LocalStrings.BoxDestinationException, ex);
            }
            return itemInfo != null;
        }

        /// <summary>
        /// Create folder on host
        /// </summary>
        /// <param name="path">Path to create</param>
        protected override void DoCreateFolder(string path) {
            try {
                // An empty path is the backup folder itself, so nothing is created.
                if (!string.IsNullOrEmpty(path)) {
                    var nodes = path.Split(PathSeparators);
                    Explorer.CreateFolder(BackupFolderInfo, nodes);
                }
            }
            catch (Exception ex) {
                throw new DestinationException(MessageCodes.CreateFolderError, LocalStrings.BoxDestinationException, ex);
            }
        }

        /// <summary>
        /// Function to upload local file to remote store
        /// </summary>
        /// <param name="localFile">Local file to upload</param>
        /// <param name="remotePath">Remote path to save</param>
        protected override void DoUploadFile(FileInfo localFile, string remotePath) {
            Log.Debug("DoUploadFile. LocalFile: \"{0}\"; RemotePath: \"{1}\"", localFile?.FullName, remotePath);
            try {
                var folder = ExtractFilePath(remotePath);
                // Unlike delete and exists, upload creates the folder chain when needed and
                // uploads into the folder CreateFolder returns. The file-name part of remotePath
                // is not passed on to UploadFile.
                var folderInfo = string.IsNullOrEmpty(folder) ? BackupFolderInfo : Explorer.CreateFolder(BackupFolderInfo, folder.Split(PathSeparators));
                Explorer.UploadFile(folderInfo, localFile, 3600000);
            } 
            catch (Exception ex) {
                // The failure is logged here before being wrapped, so the original exception is
                // recorded even if the caller drops the wrapper.
                Log.ErrorException("DoUploadFile", ex);
                throw new DestinationException(MessageCodes.UploadFileError, LocalStrings.BoxDestinationException, ex);
            }
        }

        /// <summary>
        /// Functions to delete file on remote store
        /// </summary>
        /// <param name="remotePath">Remote file path to delete</param>
        protected override void DoDeleteFile(string remotePath) {
            try {
                var folder = ExtractFilePath(remotePath);
                var folderInfo = string.IsNullOrEmpty(folder) ? BackupFolderInfo : Explorer.RequestFolderMini(BackupFolderInfo, folder.Split(PathSeparators));
                // Deleting from a missing folder is a silent no-op, as is deleting a missing file
                // below.
                if (folderInfo == null) {
                    return;
                }
                var fileName = ExtractFileName(remotePath);
                var itemInfo = Explorer.RequestSubItemMini(folderInfo, "file", fileName);
                if (itemInfo != null) {
                    Explorer.DeleteFile(itemInfo.Id, true);
                }
            }
            catch (Exception ex) {
                throw new DestinationException(MessageCodes.DeleteFileError, LocalStrings.BoxDestinationException, ex);
            }
        }

        /// <summary>
        /// Returns the items in the folder whose names pass FitsMask; a null or empty pattern keeps
        /// every item. A missing folder yields an empty array rather than an exception.
        /// </summary>
        protected override IRemoteFileInfo[] DoSearch(string path, string searchPattern) {
            IRemoteFileInfo[] result;
            try {
                BoxFolderMiniInfo folderInfo;
                if (string.IsNullOrEmpty(path)) {
                    folderInfo = BackupFolderInfo;
                } else {
                    folderInfo = Explorer.RequestFolderMini(BackupFolderInfo, path.Split(PathSeparators));
                    if (folderInfo == null) {
                        return new IRemoteFileInfo[0];
                    }
                }
                result = Explorer
                    .SearchItems(folderInfo, name => string.IsNullOrEmpty(searchPattern) || FitsMask(name, searchPattern))
                    .Select(ToRemoteFileInfo)
                    .ToArray();
            } 
            catch (Exception ex) {
                throw new DestinationException(MessageCodes.SearchFilesError, LocalStrings.BoxDestinationException, ex);
            }
            return result;
        }

        /// <summary>
        /// Succeeds only if the file named by remotePath can be found and its server-reported size
        /// equals the local file's length. Otherwise it returns false with a localized reason in
        /// message.
        /// </summary>
        protected override bool DoVerifyFile(FileInfo localFile, string remotePath, out string message) {
            try {
                var filePath = ExtractFilePath(remotePath);
                // The folder chain is created rather than only looked up, by way of
                // DoRemoteFunction.
                var folderInfo = string.IsNullOrEmpty(filePath) ? BackupFolderInfo : DoRemoteFunction(() => Explorer.CreateFolder(BackupFolderInfo, filePath.Split(PathSeparators)), null);
                var fileName = ExtractFileName(remotePath);

                BoxItemMiniInfo fileItemInfo = null;
                // The lookup is tried up to 5 times with a 200 ms sleep after each miss, so a file
                // that is still missing costs about 1 s of waiting before false is returned.
                for (var i = 0; i < 5; ++i) {
                    fileItemInfo = Explorer.RequestSubItemMini(folderInfo, "file", fileName);
                    if (fileItemInfo != null) {
                        break;
                    }
                    Thread.Sleep(200);
                }
                if (fileItemInfo == null) {
                    message = string.Format(LocalStrings.ErrorFile0NotFound, fileName);
                    return false;
                }

                BoxFileInfo fileInfo = null;
                // The same 5-try, 200 ms polling is repeated for the full file info, which is
                // fetched by the item's id.
                for (var i = 0; i < 5; ++i) {
                    fileInfo = Explorer.RequestFileInfo(fileItemInfo.Id);
                    if (fileInfo != null) {
                        break;
                    }
                    Thread.Sleep(200);
                }
                if (fileInfo == null) {
                    message = string.Format(LocalStrings.ErrorFile0NotFound, remotePath);
                    return false;
                }
                // A file info without a size fails verification instead of passing it.
                if (fileInfo.Size.HasValue) {
                    if (fileInfo.Size.Value != localFile.Length) {
                        message = string.Format(LocalStrings.ErrorMessageFileSize0NotEquals1, remotePath, localFile.Name);
                        return false;
                    }
                } else {
                    message = LocalStrings.ErrorGettingFileSize;
                    return false;
                }
            } catch (Exception ex) {
                throw new DestinationException(MessageCodes.VerifyFilesError, LocalStrings.BoxDestinationException, ex);
            }
            // On success the message is an empty string, never null.
            message = string.Empty;
            return true;
        }

        /// <summary>
        /// Get destination text to logging
        /// </summary>
        /// <param name="destinationText">Destination text - configuration part</param>
        /// <returns>Full destination text to log</returns>
        public override string GetDestinationTextToLog(string destinationText) {
            return string.Format("{0}:{1}", Destination.Name, destinationText);
        }

        /// <summary>
        /// Path receives the parent folder's id, not a name path, and is empty when there is no
        /// parent. Type strings other than "file" and "folder" map to FileType.Unknown.
        /// </summary>
        private static IRemoteFileInfo ToRemoteFileInfo(BoxItemMiniInfo boxItemInfo) {
            return new DefaultRemoteFileInfo {
                Name = boxItemInfo.Name,
                Path = boxItemInfo.Parent != null ? boxItemInfo.Parent.Id : string.Empty,
                Type = boxItemInfo.Type == "file" ? FileType.File : boxItemInfo.Type == "folder" ? FileType.Folder : FileType.Unknown,
                Attributes = new DefaultRemoteFileAttributes {
                    CreatedDateTime = boxItemInfo.CreatedAt,
                    UpdatedDateTime = boxItemInfo.ModifiedAt
                }
            };
        }

        /// <summary>
        /// Backup folder information
        /// </summary>
        protected BoxFolderMiniInfo BackupFolderInfo { get; private set; }

        /// <summary>
        /// Stored in the configuration's common data. Setting null or empty deletes the entry, and
        /// reads then fall back to string.Empty.
        /// </summary>
        protected string BackupFolderPath {
            get { return Destination.Configuration.ConfigurationInfo.LoadExternalCommonData(BackupPathExtData, string.Empty); }
            private set {
                var configurationInfo = Destination.Configuration.ConfigurationInfo;
                if (string.IsNullOrEmpty(value)) {
                    configurationInfo.DeleteExternalCommonData(BackupPathExtData);
                } else {
                    configurationInfo.SaveExternalCommonData(BackupPathExtData, value);
                }            
            }
        }

        /// <summary>
        /// The backup folder's server id, persisted like BackupFolderPath. An empty value sends
        /// OnConnectionConnected down the full path-resolution branch.
        /// </summary>
        protected string BackupFolderId {
            get { return Destination.Configuration.ConfigurationInfo.LoadExternalCommonData(BackupFolderIdExtData, string.Empty); }
            private set {
                var configurationInfo = Destination.Configuration.ConfigurationInfo;
                if (string.IsNullOrEmpty(value)) {
                    configurationInfo.DeleteExternalCommonData(BackupFolderIdExtData);
                } else {
                    configurationInfo.SaveExternalCommonData(BackupFolderIdExtData, value);
                }
            }
        }

        private void OnConnectionConnected(object sender, EventArgs e) {
            // Expects the configuration to be a BoxcomDestinationConfiguration, since its Path is
            // read unconditionally below.
            var configuration = Destination.Configuration as BoxcomDestinationConfiguration;
            var backupFolderId = BackupFolderId;
            var backupFolderPath = BackupFolderPath;
            // The folder is resolved from scratch when no id is stored or the configured path
            // differs from the saved one. For example, a saved "Backups" against a configured
            // "Backups/Daily" takes this branch.
            if (string.IsNullOrEmpty(backupFolderId) || backupFolderPath != configuration.Path) {
                var path = configuration.Path;

                var rootInfo = Explorer.RequestRootFolder();
                if (string.IsNullOrEmpty(path)) {
                    BackupFolderInfo = rootInfo;
                } else {
                    var nodes = path.Split(PathSeparators);                 
                    // An existing folder is looked up first, and the chain is created under the
                    // root only when the lookup returns null.
                    BackupFolderInfo = Explorer.RequestFolderMini(rootInfo, nodes) ?? Explorer.CreateFolder(rootInfo, nodes);
                }

                // A null path is saved as empty, which deletes the stored entry via the setter.
                BackupFolderPath = path ?? string.Empty;
                // Saving the id lets the next connect with an unchanged path fetch the folder
                // directly by id.
                BackupFolderId = BackupFolderInfo.Id;
            } else {
                var rootInfo = Explorer.RequestRootFolder();
                BoxFolderMiniInfo folderInfo = Explorer.RequestFolder(backupFolderId);
                // it is possible that folder on server was deleted
                if (folderInfo == null) {
                    // The fallback creates the folder chain directly from the configured path, or
                    // uses the root when the path is empty.
                    var path = configuration.Path;
                    if (string.IsNullOrEmpty(path)) {
                        folderInfo = rootInfo;
                    } else {
                        var nodes = path.Split(PathSeparators);
                        folderInfo = Explorer.CreateFolder(rootInfo, nodes);
                    }
                }
                // For a non-root folder, its PathCollection entry names are joined with '/' and
                // compared case-insensitively to the configured path. Entries "Backups" and
                // "Daily" give "Backups/Daily". On a mismatch the configured chain is created
                // under the root and used instead.
                if (folderInfo.Id != rootInfo.Id) {
                    if (folderInfo.PathCollection != null && !string.IsNullOrEmpty(configuration.Path)) {
                        var sb = new StringBuilder();
                        foreach (BoxFolderMiniInfo parentInfo in folderInfo.PathCollection.Entries) {
                            if (sb.Length > 0) {
                                sb.Append(PathSeparators[0]);
                            }
                            sb.Append(parentInfo.Name);
                        }
                        if (!sb.ToString().Equals(configuration.Path, StringComparison.InvariantCultureIgnoreCase)) {
                            folderInfo = Explorer.CreateFolder(rootInfo, configuration.Path.Split(PathSeparators));
                        }
                    }
                }
                BackupFolderInfo = folderInfo;
            }
        }

        /// <summary>
        /// Clearing the explorer makes the next Explorer access build a new one from whatever
        /// provider the connection has at that time.
        /// </summary>
        private void OnConnectionDisconnected(object sender, EventArgs e) {
            BackupFolderInfo = null;
            Explorer = null;
        }

        /// <summary>
        /// Double-checked lazy creation that expects the connection to be a
        /// BoxcomDestinationConnection. When its provider is null the getter returns null,
        /// _explorer stays null, and creation is retried on the next access.
        /// </summary>
        protected BoxExplorer Explorer {
            get {
                if (_explorer == null) {
                    lock (_syncRoot) {
                        if (_explorer == null) {
                            var provider = (Destination.Connection as BoxcomDestinationConnection).Provider;
                            _explorer = provider != null ? new BoxExplorer(provider) : null;
                        }
                    }
                }
                return _explorer;
            }
            set {
                // Assigning the same instance skips taking the lock.
                if (!ReferenceEquals(_explorer, value)) {
                    lock (_syncRoot) {
                        _explorer = value;
                    }
                }
            }
        }

        /// <summary>
        /// The logger is fetched from LogManager on every access rather than cached.
        /// </summary>
        private static NLog.Logger Log {
            get { return NLog.LogManager.GetCurrentClassLogger(); }
        }
    }
}
