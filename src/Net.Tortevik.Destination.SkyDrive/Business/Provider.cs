/*
 * Lazily creates two shared objects for SkyDrive API calls. One is a single RestClient aimed at
 * ApiUrl. The other is the user info, fetched through that client with the auth info from the
 * supplied callback. Both are built under one shared lock, using double-checked creation over
 * volatile fields so that later reads skip the lock.
 */
using System;
using System.Reflection;
using RestSharp;

namespace Net.Tortevik.Destination.SkyDrive.Business
{
    /// <summary>
    /// Represents SkyDrive API provider.
    /// </summary>
    public class Provider
    {
        private volatile SkyDriveUserInfo _userInfo;
        private volatile RestClient _restClient;

        /// <summary>
        /// The API URL; the appSettings key SkyDrive.ApiUrl points it elsewhere.
        /// </summary>
        internal static string ApiUrl
        {
            get { return System.Configuration.ConfigurationManager.AppSettings["SkyDrive.ApiUrl"] ?? "https://apis.live.net/v5.0/"; }
        }

        private readonly object _syncRoot;

        public Provider(Func<AuthInfo> getAuthInfo)
        {
            _syncRoot = new object();
            GetAuthInfo = getAuthInfo;
        }

        public Func<AuthInfo> GetAuthInfo { get; private set; }

        #region Operations

        public SkyDriveUserInfo UserInfo
        {
            get
            {
                if (_userInfo == null)
                {
                    // The client is obtained before entering the lock; its own getter takes the
                    // same _syncRoot.
                    var restClient = RestClient;
                    lock (_syncRoot)
                    {
                        if (_userInfo == null)
                        {
                            var authInfo = GetAuthInfo();
                            // A null from GetAuthInfo leaves _userInfo null, so the next read
                            // calls the callback and tries again.
                            _userInfo = authInfo == null ? null : SkyDriveUserInfo.RequestInstance(restClient, authInfo);
                        }
                    }
                }

                return _userInfo;
            }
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
                            _restClient = new RestClient(Provider.ApiUrl) { UserAgent = GetUserAgent() };
                    }
                }

                return _restClient;
            }
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Produces "&lt;RestSharp assembly name&gt;/&lt;its version&gt; (&lt;OS text&gt;; NET CLR
        /// &lt;runtime version&gt;)", with "Microsoft" removed from the OS text, so "Microsoft
        /// Windows NT ..." becomes "Windows NT ...". AuthInfo.RequestRefresh sends the same agent.
        /// </summary>
        internal static string GetUserAgent()
        {
            var restSharpAssembly = typeof(IRestClient).Assembly;
            return string.Format("{0}/{1}",
                    restSharpAssembly.GetName().Name, restSharpAssembly.GetName().Version) +
                    string.Format(" ({0};",
                      Environment.OSVersion.ToString().Replace("Microsoft", string.Empty).Trim()) +
                    string.Format(" NET CLR {0})", Environment.Version);
        }

        #endregion
    }
}
