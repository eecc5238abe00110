using System.IO;

namespace Net.Tortevik.Destination.Core
{
    /// <summary>
    /// Represents arguments containing information for event that fires when some file was uploaded.
    /// </summary>
    public class FileUploadEventArgs : System.EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FileUploadEventArgs"/> class.
        /// </summary>
        /// <param name="localFile">The local file.</param>
        /// <param name="remotePath">The remote path.</param>
        public FileUploadEventArgs(FileInfo localFile, string remotePath)
        {
            // Both values are stored as given; the local file is not required to exist and neither
            // value is validated.
            LocalFile = localFile;
            RemotePath = remotePath;
        }

        /// <summary>
        /// Gets the local file.
        /// </summary>
        public FileInfo LocalFile
        {
            get; 
            private set;
        }

        /// <summary>
        /// Gets the remote path.
        /// </summary>
        public string RemotePath
        {
            get; 
            private set;
        }
    }
}
