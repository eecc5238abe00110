using System;

namespace Net.Tortevik.Destination.Core
{
    /// <summary>
    /// Represents information about remote file or folder.
    /// </summary>
    public class DefaultRemoteFileInfo : IRemoteFileInfo
    {
        /// <summary>
        /// Gets or sets file path. Path does not included file or folder name.
        /// </summary>
        public string Path { get; set; }

        /// <summary>
        /// Gets or sets file or folder name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets file type.
        /// </summary>
        public FileType Type { get; set; }

        /// <summary>
        /// Gets or sets file attributes.
        /// </summary>
        public IRemoteFileAttributes Attributes { get; set; }
    }
}
