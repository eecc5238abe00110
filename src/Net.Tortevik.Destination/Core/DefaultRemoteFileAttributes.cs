using System;

namespace Net.Tortevik.Destination.Core
{
    /// <summary>
    /// Simple class that contains RemoteFileAttributes properties realization.
    /// </summary>
    public class DefaultRemoteFileAttributes : IRemoteFileAttributes
    {
        /// <summary>
        /// Gets or sets file or folder created datetime.
        /// </summary>
        public DateTime? CreatedDateTime { get; set; }

        /// <summary>
        /// Gets or sets file or folder updated datetime.
        /// </summary>
        public DateTime? UpdatedDateTime { get; set; }
    }
}
