/*
 * Opens and closes a destination's connection to its folder. For a network folder with a user name
 * or password, opening maps the share and closing unmaps it; a failure in either step is wrapped
 * in a DestinationException with an initialization or finalization code. A flag records whether
 * this instance mapped the share, so closing only unmaps what opening mapped.
 */
using System;
using Net.Tortevik.Destination.Core;
using Net.Tortevik.Destination.Network;

namespace Net.Tortevik.Destination.Folder
{
    public class FolderDestinationConnection : DestinationConnectionBase
    {
        /// <summary>
        /// True only between a successful map in OpenConnection and the next CloseConnection.
        /// </summary>
        private bool _isConnectedToNetworkShare;

        public FolderDestinationConnection(IBackupDestination destination) 
            : base(destination)
        {
        }

        protected override void OpenConnection()
        {
            FolderDestinationConfiguration configuration = GetConfiguration();

            if (configuration.IsNetworkFolder)
            {
                // Local folders and network folders without credentials need no mapping, so
                // opening does nothing for them.
                if (!string.IsNullOrEmpty(configuration.UserName) || !string.IsNullOrEmpty(configuration.Password))
                {
                    try
                    {
                        NetworkDrive.MapSharedFolder(configuration.Path, configuration.UserName, configuration.Password);
                        // Set only after mapping returns, so a failed map leaves the flag false
                        // and closing will not try to unmap.
                        _isConnectedToNetworkShare = true;
                    }
                    catch (Exception exception)
                    {
                        throw new DestinationException(MessageCodes.InitializationError, LocalStrings.DestinationConnectionExceptionMessage, exception);
                    }
                }
            }
        }

        protected override void CloseConnection()
        {
            if (_isConnectedToNetworkShare)
            {
                FolderDestinationConfiguration configuration = GetConfiguration();

                try
                {
                    try
                    {
                        NetworkDrive.UnmapDrive(configuration.Path);
                    }
                    catch (Exception exception)
                    {
                        throw new DestinationException(MessageCodes.FinalizationError, LocalStrings.FolderDestinationExceptionMessage, exception);
                    }
                }
                finally
                {
                    // Cleared even when unmapping throws, so a later close does not try again.
                    _isConnectedToNetworkShare = false;
                }
            }
        }

        private FolderDestinationConfiguration GetConfiguration()
        {
            // Returns null when the destination's configuration is some other type.
            return Destination.Configuration as FolderDestinationConfiguration;
        }
    }
}
