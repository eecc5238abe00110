/*
 * Supplies the FTP data connection modes with their localized display names as key-value pairs,
 * Passive listed before Active. The list is built once, under a lock, on first access, and the
 * same instance is returned afterwards. Any change a caller makes to it is therefore seen by every
 * later caller.
 */
using System.Collections.Generic;
using Net.Tortevik.Destination.Core;

namespace Net.Tortevik.Destination.FTP
{
    /// <summary>
    /// Represents list of data connection constants.
    /// </summary>
    public static class FtpDataConnections
    {
        /// <summary>
        /// Gets list of data connections constants.
        /// </summary>
        public static List<KeyValuePair<FtpDataConnection, string>> DataConnections
        {
            get
            {
                if (_dataConnections == null)
                {
                    // Double's checked locking
                    lock(SyncRoot)
                    {
                        if (_dataConnections == null)
                        {
                            // The list is filled in a local and published only when complete, so a
                            // thread passing the unlocked check never sees a half-built list.
                            var dataConnections = new List<KeyValuePair<FtpDataConnection, string>>();
                            dataConnections.Add(
                                new KeyValuePair<FtpDataConnection, string>(
                                    FtpDataConnection.Passive,
                                    LocalStrings.FtpConnectionModePassive));
                            dataConnections.Add(
                                new KeyValuePair<FtpDataConnection, string>(
                                    FtpDataConnection.Active,
                                    LocalStrings.FtpConnectionModeActive));
                            _dataConnections = dataConnections;
                        }
                    }

                }

                return _dataConnections;
            }
        }

        #region [====== Members ======]

        private static readonly object SyncRoot = new object();
        private static volatile List<KeyValuePair<FtpDataConnection, string>> _dataConnections;

        #endregion
    }
}
