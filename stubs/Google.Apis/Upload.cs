// Stands in for Google.Apis.Upload's IUploadProgress and UploadStatus: the progress a chunked
// upload reports after each chunk.
using System;

namespace Google.Apis.Upload
{
    /// <summary>
    /// Upload states, and the progress snapshot (status, bytes sent, error) reported after each
    /// chunk.
    /// </summary>
    public enum UploadStatus
    {
        NotStarted,
        Uploading,
        Completed,
        Failed
    }

    public interface IUploadProgress
    {
        UploadStatus Status { get; }
        long BytesSent { get; }
        Exception Exception { get; }
    }

    internal class UploadProgress : IUploadProgress
    {
        internal UploadProgress(UploadStatus status, long bytesSent, Exception exception)
        {
            Status = status;
            BytesSent = bytesSent;
            Exception = exception;
        }

        public UploadStatus Status { get; private set; }
        public long BytesSent { get; private set; }
        public Exception Exception { get; private set; }
    }
}
