// Stands in for Google.GData.Client.MediaFileSource: a local file offered for upload.
using System.IO;

namespace Google.GData.Client
{
    /// <summary>
    /// Reports a local file's length and opens a new read stream each call.
    /// </summary>
    public class MediaFileSource
    {
        private readonly string _fileName;

        public MediaFileSource(string fileName, string contentType)
        {
            _fileName = fileName;
            ContentType = contentType;
        }

        public string ContentType { get; private set; }

        public long ContentLength
        {
            get { return new FileInfo(_fileName).Length; }
        }

        public Stream GetDataStream()
        {
            return new FileStream(_fileName, FileMode.Open, FileAccess.Read, FileShare.Read);
        }
    }
}
