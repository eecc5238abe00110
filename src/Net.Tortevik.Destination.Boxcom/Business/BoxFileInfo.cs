using System;
using System.IO;
using System.Linq;
using System.Net;
using Net.Tortevik.Destination.Boxcom.Resources;
using Newtonsoft.Json.Linq;
using NLog;
using RestSharp;

namespace Net.Tortevik.Destination.Boxcom.Business
{
    /// <summary>
    /// Представляет информацию о файле.
    /// </summary>
    public class BoxFileInfo : BoxItemMiniInfo
    {
        public BoxFileInfo(string data) : this(JObject.Parse(data))
        { }

        public BoxFileInfo(JObject data) : base(data)
        {
            TrashedAt = data.GetDateTimeValue("trashed_at");
            PurgedAt = data.GetDateTimeValue("purged_at");
        }

        /// <summary>
        /// The static constructor runs before any member of this class is first used, so the upload
        /// prefix is registered before the first upload request is created.
        /// </summary>
        static BoxFileInfo()
        {
            // Registers a custom creator for every request whose URI starts with the upload base
            // address, so those requests go out chunked and unbuffered.
            WebRequest.RegisterPrefix(Provider.UploadUri, new MyRequestCreator());
        }

        // *****************************************************************************
        // *****************************************************************************
        // Методы создания экземпляра класса.

        /// <summary>
        /// Возвращает информацию о файле.
        /// </summary>
        /// <param name="restClient"> Клиент запросов. </param>
        /// <param name="authToken"> Токен авторизации пользователя. </param>
        /// <param name="id"> Файл ID. </param>
        /// <exception cref="BoxException">
        ///     Во время выполнения запроса произошел сбой.
        /// </exception>
        internal static BoxFileInfo RequestInstance(RestClient restClient, AuthToken authToken, string id)
        {
            if (restClient == null)
            {
                throw new ArgumentNullException("restClient");
            }

            if (authToken == null)
            {
                throw new ArgumentNullException("authToken");
            }

            var request = new RestRequest(string.Format("files/{0}", id), Method.GET)
                .AddParameter("Authorization", string.Format("Bearer {0}", authToken.AccessToken), ParameterType.HttpHeader);
            var response = restClient.Execute(request);

            Exception exception;
            if (ResponseChecker.HasError(response, out exception))
            {
                throw exception;
            }

            return new BoxFileInfo(response.Content);
        }

        /// <summary>
        /// Uploads file.
        /// </summary>
        /// <param name="restClient"> Client requests. </param>
        /// <param name="authToken">
        ///     Authorization token of user.
        /// </param>
        /// <param name="folder"> Parent folder. </param>
        /// <param name="localFile"> File to upload. </param>
        /// <exception cref="BoxException">
        ///     There was a failure during the executing a request.
        /// </exception>
        internal static BoxFileInfo UploadFile(RestClient restClient, AuthToken authToken, BoxFolderMiniInfo folder, FileInfo localFile)
        {
            // Log is re-read on each access; keeping one reference lets the catch block and the
            // debug line use the same logger.
            var log = Log;
            // Argument checks sit inside a try so a missing argument is logged before it is
            // rethrown to the caller.
            try
            {
                if (restClient == null)
                {
                    throw new ArgumentNullException("restClient");
                }

                if (authToken == null)
                {
                    throw new ArgumentNullException("authToken");
                }

                if (folder == null)
                {
                    throw new ArgumentNullException("folder");
                }

                if (localFile == null)
                {
                    throw new ArgumentNullException("localFile");
                }
            }
            catch (Exception ex)
            {
                log.ErrorException("UploadFile", ex);
                throw;
            }
            // Only the base address and token expiry are logged; the access token itself stays out
            // of the log.
            log.Debug("UploadFile. BaseUrl: \"{0}\"; AccessTokenExpirationUtc: \"{1}\"",
                      restClient.BaseUrl, authToken.AccessTokenExpirationUtc);

            var request = new RestRequest("files/content", Method.POST);
            request.AddParameter("Authorization", string.Format("Bearer {0}", authToken.AccessToken), ParameterType.HttpHeader)
                .AddParameter("filename", localFile.Name, ParameterType.GetOrPost)
                .AddParameter("parent_id", folder.Id, ParameterType.GetOrPost);
            // The file part is read from disk by full path when the request executes, so the local
            // file must still exist at that point.
            request.AddFile("filename1", localFile.FullName);
            var response = restClient.Execute(request);
            // A 409 means an item with this name already exists in the folder; when the conflict
            // entry is a file, its id is used to upload new content over it.
            if (response.StatusCode == HttpStatusCode.Conflict)
            {
                var rootToken = JObject.Parse(response.Content);
                // SelectTokens returns an empty sequence rather than null when the path is
                // missing, so FirstOrDefault simply finds nothing.
                var conflicts = rootToken.SelectTokens("context_info.conflicts");
                if (conflicts != null)
                {
                    var conflictToken = conflicts
                        .FirstOrDefault(x => x.SelectToken("type").Value<string>() == "file");
                    if (conflictToken != null)
                    {
                        var idToken = conflictToken.SelectToken("id");
                        if (idToken != null)
                        {
                            var id = idToken.Value<string>();
                            // A conflict with a folder, or one without an id, falls through to the
                            // error check below instead of replacing anything.
                            return UpdateFile(restClient, authToken, id, localFile);
                        }
                    }
                }
            }

            Exception exception;
            if (ResponseChecker.HasError(response, out exception))
            {
                throw exception;
            }

            return new BoxFileInfo(response.Content);
        }

        /// <summary>
        /// Updates existing file.
        /// </summary>
        /// <param name="restClient"> Client requests. </param>
        /// <param name="authToken">
        ///     Authorization token of user.
        /// </param>
        /// <param name="fileId"> File ID. </param>
        /// <param name="localFile"> File to upload. </param>
        /// <exception cref="BoxException">
        ///     There was a failure during the executing a request.
        /// </exception>
        internal static BoxFileInfo UpdateFile(RestClient restClient, AuthToken authToken, string fileId,
                                               FileInfo localFile)
        {
            if (restClient == null)
            {
                throw new ArgumentNullException("restClient");
            }

            if (authToken == null)
            {
                throw new ArgumentNullException("authToken");
            }

            // Posting to files/{id}/content stores new content for an existing file, so the caller
            // must pass the id of a file, not a folder.
            var request = new RestRequest(string.Format("files/{0}/content", fileId), Method.POST);
            request.AddParameter("Authorization", string.Format("Bearer {0}", authToken.AccessToken), ParameterType.HttpHeader)
                .AddParameter("filename", localFile.Name, ParameterType.GetOrPost);
            request.AddFile("filename1", localFile.FullName);

            var response = restClient.Execute(request);

            Exception exception;
            if (ResponseChecker.HasError(response, out exception))
            {
                throw exception;
            }

            return new BoxFileInfo(response.Content);
        }

        /// <summary>
        /// Deletes file.
        /// </summary>
        /// <param name="restClient"> Client requests. </param>
        /// <param name="authToken">
        ///     Authorization token of user.
        /// </param>
        /// <param name="fileId"> File ID. </param>
        /// <param name="permanently">
        ///     Permanently deletes an item that is in the trash.
        ///     The item will no longer exist in Box. This action
        ///     cannot be undone.
        /// </param>
        /// <exception cref="BoxException">
        ///     There was a failure during the executing a request
        ///     or file item with a <paramref name="fileId"/> is not found.
        /// </exception>
        internal static void DeleteFile(RestClient restClient, AuthToken authToken, string fileId,
                                             bool permanently)
        {
            if (restClient == null)
            {
                throw new ArgumentNullException("restClient");
            }

            if (authToken == null)
            {
                throw new ArgumentNullException("authToken");
            }

            var request = new RestRequest(string.Format("files/{0}", fileId), Method.DELETE)
                .AddParameter("Authorization", string.Format("Bearer {0}", authToken.AccessToken), ParameterType.HttpHeader);
            var response = restClient.Execute(request);

            // Only 204 No Content counts as success; any other status throws, using the parsed
            // error if there is one, or the status code and transport message otherwise.
            if (response.StatusCode != HttpStatusCode.NoContent)
            {
                Exception exception;
                if (ResponseChecker.HasError(response, out exception))
                {
                    throw exception;
                }

                throw new InvalidOperationException(string.Format("\"{0}\": {1}", response.StatusCode, response.ErrorMessage));
            }

            // Purging from the trash happens only after the normal delete succeeded, because the
            // file has to be in the trash before it can be removed for good.
            if (permanently)
            {
                DeleteTrashFile(restClient, authToken, fileId);
            }
        }

        /// <summary>
        ///     Permanently deletes a file that is in the trash. This action cannot be undone.
        /// </summary>
        /// <param name="restClient"> Client requests. </param>
        /// <param name="authToken">
        ///     Authorization token of user.
        /// </param>
        /// <param name="fileId"> File ID. </param>
        /// <exception cref="BoxException">
        ///     There was a failure during the executing a request
        ///     or file item with a <paramref name="fileId"/> is not found.
        /// </exception>
        internal static void DeleteTrashFile(RestClient restClient, AuthToken authToken, string fileId)
        {
            if (restClient == null)
            {
                throw new ArgumentNullException("restClient");
            }

            if (authToken == null)
            {
                throw new ArgumentNullException("authToken");
            }

            var request = new RestRequest(string.Format("files/{0}/trash", fileId), Method.DELETE)
                .AddParameter("Authorization", string.Format("Bearer {0}", authToken.AccessToken), ParameterType.HttpHeader);
            var response = restClient.Execute(request);

            // Same rule as in DeleteFile: only 204 is success, and every other status throws.
            if (response.StatusCode != HttpStatusCode.NoContent)
            {
                Exception exception;
                if (ResponseChecker.HasError(response, out exception))
                {
                    throw exception;
                }

                throw new InvalidOperationException(string.Format("\"{0}\": {1}", response.StatusCode, response.ErrorMessage));
            }
        }
        // *****************************************************************************
        // *****************************************************************************
        private class MyRequestCreator : IWebRequestCreate
        {
            /// <summary>
            /// This is the scheme of the upload address; the creator puts it back onto the URI
            /// before building the real request.
            /// </summary>
            private static readonly string RealScheme = new Uri(Provider.UploadUri).Scheme;

            /// <summary>
            /// Builds a default request for the same URI, then sets the options required for
            /// uploads.
            /// </summary>
            public WebRequest Create(Uri uri)
            {
                var wr = WebRequest.CreateDefault(new UriBuilder(uri)
                {
                    Scheme = RealScheme
                }.Uri);
                Configure(wr);
                return wr;
            }

            private void Configure(WebRequest request)
            {
                var httpWebRequest = request as HttpWebRequest;
                // Non-HTTP requests are returned unchanged, because the chunking options exist
                // only on HttpWebRequest.
                if (httpWebRequest == null)
                {
                    return;
                }
                // With buffering off and chunked sending on, the upload body is streamed instead
                // of being held in memory in full, so large files do not need a matching amount of
                // RAM.
                httpWebRequest.AllowWriteStreamBuffering = false;
                httpWebRequest.SendChunked = true;
            }
        }

        public DateTime? TrashedAt { get; private set; }

        public DateTime? PurgedAt { get; private set; }

        private static Logger Log
        {
            get { return LogManager.GetCurrentClassLogger(); }
        }
    }
}
