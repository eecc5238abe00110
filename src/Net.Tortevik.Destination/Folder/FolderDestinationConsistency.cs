using System.IO;
using Net.Tortevik.Destination.Core;
using Net.Tortevik.Destination.Network;

namespace Net.Tortevik.Destination.Folder
{
    /// <summary>
    /// This class can check folder destination configuration consistency.
    /// </summary>
    public class FolderDestinationConsistency : DestinationConsistencyBase
    {
        /// <summary>
        /// Error code of the situation when folder does not exists or doesn't have an access.
        /// </summary>
        public const string ConsistencyCodeFolderNotExists = "path:1";

        /// <summary>
        /// Initialize new instance.
        /// </summary>
        /// <param name="destination">Destination.</param>
        public FolderDestinationConsistency(IBackupDestination destination) : base(destination)
        {
        }

        protected override void DoCheckConsistency()
        {
            var config = Destination.Configuration as FolderDestinationConfiguration;
            if (config != null)
            {
                // Both messages share the same code, so exactly one of them is kept at a time by
                // removing the other before adding.
                string path = config.Path;
                if (string.IsNullOrEmpty(path))
                {
                    RemoveMessage(FolderNotExistsMessage);
                    AddMessage(FolderNotSpecifiedMessage);
                    return;
                }

                RemoveMessage(FolderNotSpecifiedMessage);

                // A UNC path such as \\server\share is accepted without contacting the server,
                // because Directory.Exists is false when access is missing.
                if (Directory.Exists(path) || IsValidNetworkPath(path))
                {
                    RemoveMessage(FolderNotExistsMessage);
                    return;
                }

                AddMessage(FolderNotExistsMessage);
            }
        }

        private static bool IsValidNetworkPath(string path)
        {
            // Directory.Exists(path) returns false for network paths without access.

            if(string.IsNullOrEmpty(path))
            {
                return false;
            }

            // Only the \\ prefix and one more character are checked; "\\x" passes even though it
            // names no share.
            return path.StartsWith(@"\\") && path.Length > 2;
        }

        /// <summary>
        /// Gets common folder not exists message.
        /// </summary>
        protected IConsistencyMessage FolderNotExistsMessage
        {
            get
            {
                // Messages are cached so AddMessage and RemoveMessage receive the same instance on
                // every check.
                return _folderNotExistsMessage ??
                       (_folderNotExistsMessage = new DefaultConsistencyMessage(
                           ConsistencyCodeFolderNotExists,
                           ConsistencyType.Error,
                           LocalStrings.ConsistencyFolderNotExists));
            }
        }

        /// <summary>
        /// Gets common folder not specified message.
        /// </summary>
        protected IConsistencyMessage FolderNotSpecifiedMessage
        {
            get
            {
                return _folderNotSpecifiedMessage ??
                       (_folderNotSpecifiedMessage = new DefaultConsistencyMessage(
                           ConsistencyCodeFolderNotExists,
                           ConsistencyType.Error,
                           LocalStrings.ConsistencyFolderNotSpecified));
            }
        }

        #region [====== Members ======]

        private IConsistencyMessage _folderNotExistsMessage;
        private IConsistencyMessage _folderNotSpecifiedMessage;

        #endregion
    }
}
