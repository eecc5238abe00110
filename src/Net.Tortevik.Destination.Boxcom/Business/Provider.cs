/*
 * Entry point that holds the REST clients and the token callback for Box calls. The clients and
 * the user info are created lazily with double-checked locking on one shared lock, and the fields
 * are volatile so that a value published by one thread is seen by the others.
 */
using System;
using System.Configuration;
using Net.Tortevik.Destination.Boxcom.Resources;
using RestSharp;

namespace Net.Tortevik.Destination.Boxcom.Business
{
    public class Provider
    {
        /// <summary>
        /// Both URIs are read from app settings on every access and fall back to the public Box
        /// endpoints when the key is absent.
        /// </summary>
        internal static string ApiUri { get { return ConfigurationManager.AppSettings["Boxcom.ApiUri"] ?? "https://api.box.com/2.0"; } }
        internal static string UploadUri { get { return ConfigurationManager.AppSettings["Boxcom.UploadUri"] ?? "https://upload.box.com/api/2.0"; } }

        /// <summary>
        /// Cached once per Provider; if the request throws, it stays null and the next call tries
        /// again.
        /// </summary>
        private volatile BoxUserInfo _userInfo;
        /// <summary>
        ///     Метод, вызываемый при получении токена авторизации.
        /// </summary>
        public Func<AuthToken> OnGetAuthToken;
        private readonly object _syncRoot;

        private volatile RestClient _restClient;
        private volatile RestClient _uploadClient;

        public Provider(Func<AuthToken> onGetAuthToken)
        {
            _syncRoot = new object();
            OnGetAuthToken = onGetAuthToken;
        }

        public BoxUserInfo GetUserInfo()
        {
            if (_userInfo == null)
            {
                var restClient = RestClient;
                // The request runs while the lock is held, so threads calling at the same time
                // wait for one network round trip instead of each sending their own.
                lock (_syncRoot)
                {
                    if (_userInfo == null)
                    {
                        var token = OnGetAuthToken();
                        _userInfo = BoxUserInfo.RequestInstance(restClient, token);
                    }
                }
            }
            return _userInfo;
        }

        /// <summary>
        /// Calls OnGetAuthToken on every request, so the callback decides when to refresh. Returns
        /// null when the folder is not found.
        /// </summary>
        public BoxFolderInfo RequestFolderInfo(string folderId, int limit = 100, int offset = 0)
        {
            var token = OnGetAuthToken();
            return BoxFolderInfo.RequestInstance(RestClient, token, folderId, limit, offset);
        }

        internal RestClient RestClient
        {
            get
            {
                if (_restClient == null)
                {
                    lock (_syncRoot)
                    {
                        if (_restClient == null)
                        {
                            _restClient = new RestClient(ApiUri);
                        }
                    }
                }
                return _restClient;
            }
        }

        /// <summary>
        /// Separate client for the upload host, since uploads go to a different base URI from the
        /// metadata API.
        /// </summary>
        internal RestClient UploadClient
        {
            get
            {
                if (_uploadClient == null)
                {
                    lock (_syncRoot)
                    {
                        if (_uploadClient == null)
                        {
                            _uploadClient = new RestClient(UploadUri);
                        }
                    }
                }
                return _uploadClient;
            }
        }
    }
}
