// Stands in for Google.Apis.Drive.v2 (DriveService, FilesResource, AboutResource): the Drive API v2
// requests the Google Drive destination sends, carried out on the local drive folder.
using System;
using System.IO;
using Google.Apis.Drive.v2.Data;
using Google.Apis.Services;
using Google.Apis.Upload;
using Google.Apis.Util;
using File = Google.Apis.Drive.v2.Data.File;

namespace Google.Apis.Drive.v2
{
    /// <summary>
    /// Turns each Drive v2 request into a call on the local drive instead of an HTTP request to
    /// Google. The resources only build request objects, which hold their arguments until Fetch or
    /// Upload. That call first checks the access token through Authorize, then reads or writes the
    /// local folder.
    /// </summary>
    public class DriveService : BaseClientService
    {
        public DriveService(Initializer initializer) : base(initializer)
        {
            Files = new FilesResource(this);
            About = new AboutResource(this);
        }

        public FilesResource Files { get; private set; }
        public AboutResource About { get; private set; }

        public enum Scopes
        {
            [StringValue("https://www.googleapis.com/auth/drive")]
            Drive
        }
    }

    public class FilesResource
    {
        private readonly DriveService _service;

        internal FilesResource(DriveService service)
        {
            _service = service;
        }

        public ListRequest List()
        {
            return new ListRequest(_service);
        }

        public InsertRequest Insert(File body)
        {
            return new InsertRequest(_service, body);
        }

        public InsertMediaUpload Insert(File body, Stream stream, string contentType)
        {
            return new InsertMediaUpload(_service, body, stream, contentType);
        }

        public GetRequest Get(string fileId)
        {
            return new GetRequest(_service, fileId);
        }

        public DeleteRequest Delete(string fileId)
        {
            return new DeleteRequest(_service, fileId);
        }

        public class ListRequest
        {
            private readonly DriveService _service;

            internal ListRequest(DriveService service)
            {
                _service = service;
            }

            /// <summary>Drive search query, such as "title = 'a' and 'id' in parents".</summary>
            public string Q { get; set; }
            public string PageToken { get; set; }

            public FileList Fetch()
            {
                return _service.Authorize().List(Q, PageToken);
            }
        }

        public class InsertRequest
        {
            private readonly DriveService _service;
            private readonly File _body;

            internal InsertRequest(DriveService service, File body)
            {
                _service = service;
                _body = body;
            }

            public File Fetch()
            {
                return _service.Authorize().Insert(_body, null, null, 0);
            }
        }

        /// <summary>
        /// Sends the content in chunks of ChunkSize bytes, each as a request of its own, and
        /// reports the progress after each.
        /// </summary>
        public class InsertMediaUpload
        {
            private readonly DriveService _service;
            private readonly File _body;
            private readonly Stream _stream;

            internal InsertMediaUpload(DriveService service, File body, Stream stream, string contentType)
            {
                _service = service;
                _body = body;
                _stream = stream;
                ContentType = contentType;
            }

            public string ContentType { get; private set; }
            public int ChunkSize { get; set; }
            public File ResponseBody { get; private set; }
            public event Action<IUploadProgress> ProgressChanged;

            public IUploadProgress Upload()
            {
                long sent = 0;
                try
                {
                    // Google's media upload sends each chunk over HTTP to Google's upload endpoint
                    // and can resume it. Here the chunks are written to the local file instead.
                    // The token is checked again before every chunk, so one that expires
                    // mid-upload makes the upload end as Failed.
                    ResponseBody = _service.Authorize().Insert(_body, _stream, (content, buffer, count) =>
                        {
                            _service.Authorize();
                            content.Write(buffer, 0, count);
                            sent += count;
                            OnProgress(new UploadProgress(UploadStatus.Uploading, sent, null));
                        }, ChunkSize);
                }
                catch (Exception exception)
                {
                    OnProgress(new UploadProgress(UploadStatus.Failed, sent, exception));
                    throw;
                }
                var progress = new UploadProgress(UploadStatus.Completed, sent, null);
                OnProgress(progress);
                return progress;
            }

            private void OnProgress(IUploadProgress progress)
            {
                var handler = ProgressChanged;
                if (handler != null) handler(progress);
            }
        }

        public class GetRequest
        {
            private readonly DriveService _service;
            private readonly string _fileId;

            internal GetRequest(DriveService service, string fileId)
            {
                _service = service;
                _fileId = fileId;
            }

            public File Fetch()
            {
                return _service.Authorize().Get(_fileId);
            }
        }

        public class DeleteRequest
        {
            private readonly DriveService _service;
            private readonly string _fileId;

            internal DeleteRequest(DriveService service, string fileId)
            {
                _service = service;
                _fileId = fileId;
            }

            /// <summary>Deletes the file for good (not to the trash); the answer is empty.</summary>
            public string Fetch()
            {
                _service.Authorize().Delete(_fileId);
                return string.Empty;
            }
        }
    }

    public class AboutResource
    {
        private readonly DriveService _service;

        internal AboutResource(DriveService service)
        {
            _service = service;
        }

        public GetRequest Get()
        {
            return new GetRequest(_service);
        }

        public class GetRequest
        {
            private readonly DriveService _service;

            internal GetRequest(DriveService service)
            {
                _service = service;
            }

            public About Fetch()
            {
                return _service.Authorize().GetAbout();
            }
        }
    }
}
