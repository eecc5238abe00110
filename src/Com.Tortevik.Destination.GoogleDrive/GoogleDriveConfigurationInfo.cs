/*
 * Derived state for a Google Drive configuration is kept here: whether it counts as set, cached
 * account information from the OAuth2 userinfo service, and the maximum file size.
 * SetConfiguration subscribes to the configuration's PropertyChanged and InitializeAuthorization
 * events, and DropConfiguration removes both handlers. Authorization is judged only by whether an
 * access-token entry exists in external common data. Userinfo is fetched lazily under a lock and
 * cached. A new authorization clears the cache and recomputes IsSet.
 */
using System;
using System.ComponentModel;
using Google.Apis.Authentication.OAuth2;
using Google.Apis.Authentication.OAuth2.DotNetOpenAuth;
using Google.Apis.Oauth2.v2;
using Google.Apis.Oauth2.v2.Data;
using Net.Tortevik.Destination.Core;

namespace Com.Tortevik.Destination.GoogleDrive
{
  public class GoogleDriveConfigurationInfo : ConfigurationInfoBase<GoogleDriveDestinationConfiguration>
  {
    /// <summary>
    /// Key names for the token entries kept in external common data; only the access-token key is
    /// read in this class.
    /// </summary>
    internal const string ExternalParamAccessToken = "Info.AccessToken";
    internal const string ExternalParamRefreshToken = "Info.RefreshToken";
    internal const string ExternalParamAccessTokenExpirationUtc = "Info.AccessTokenExpirationUtc";
    internal const string ExternalParamAccessTokenIssueDateUtc = "Info.AccessTokenIssueDateUtc";

    private readonly object _syncRoot = new object();
    /// <summary>
    /// Volatile so the unlocked first read in the Userinfo getter sees a value published by another
    /// thread.
    /// </summary>
    private volatile UserinfoData _userinfo;

    private long? _maxFileSize;

    /// <inheritdoc />
    public GoogleDriveConfigurationInfo(GoogleDriveDestinationConfiguration configuration) : base(configuration)
    {
    }

    #region Overrides of ConfigurationInfoBase<GoogleDriveDestinationConfiguration>

    protected override void SetConfiguration(IDestinationConfiguration configuration)
    {
      var gConfiguration = configuration as GoogleDriveDestinationConfiguration;
      gConfiguration.PropertyChanged += OnConfigurationPropertyChanged;
      gConfiguration.InitializeAuthorization += OnInitializeAuthorization;
      // IsSet is computed as soon as the configuration is attached, before any event arrives.
      IsSet = EvaluateIsSet(gConfiguration);
    }

    protected override void DropConfiguration(IDestinationConfiguration configuration)
    {
      (configuration as GoogleDriveDestinationConfiguration).PropertyChanged -= OnConfigurationPropertyChanged;
      (configuration as GoogleDriveDestinationConfiguration).InitializeAuthorization -= OnInitializeAuthorization;
    }

    #endregion

    #region Userinfo

    internal UserinfoData Userinfo
    {
      get
      {
        // The value read or fetched here is returned: the field may be reset meanwhile by a new authorization.
        var userinfo = _userinfo;
        if (userinfo == null)
        {
          lock (_syncRoot)
          {
            // Checked again inside the lock, so concurrent first readers start only one fetch.
            if ((userinfo = _userinfo) == null)
            {
              if (IsAuthorized())
              {
                // The OAuth2 authenticator takes its tokens from the connection of a freshly
                // created destination, through GetAuthorization.
                var connection = Configuration.CreateDestination().Connection as GoogleDriveDestinationConnection;
                var auth = new OAuth2Authenticator<NativeApplicationClient>(
                                                                            new NativeApplicationClient(
                                                                              GoogleAuthenticationServer.Description,
                                                                              "YOUR_CLIENT_ID.apps.googleusercontent.com",
                                                                              "YOUR_CLIENT_SECRET"),
                                                                            connection.GetAuthorization);
                var oauth2Service = new Oauth2Service(new Google.Apis.Services.BaseClientService.Initializer
                                                      {
                                                        Authenticator = auth,
                                                      });

                var infoRequest = oauth2Service.Userinfo.Get();
                var data = new UserinfoData();
                try
                {
                  data.Userinfo = infoRequest.Fetch();
                }
                catch (Exception ex)
                {
                  // A failed fetch is stored in data.Error rather than thrown, and that result is
                  // cached like a success, so it is not retried until the cache is cleared.
                  data.Error = ex;
                }

                _userinfo = userinfo = data;
                IsUserinfoUpdated = true;
              }
              else
              {
                // When not authorized, nothing is cached and null is returned, so a later read
                // tries again.
                IsUserinfoUpdated = false;
              }
            }
          }
        }
        return userinfo;
      }
      set
      {
        if (_userinfo != value)
        {
          _userinfo = value;
          IsUserinfoUpdated = _userinfo != null;
          // Only the setter raises PropertyChanged; a value filled in lazily by the getter raises
          // no event.
          RaisePropertyChanged("Userinfo");
        }
      }
    }

    internal bool IsUserinfoUpdated { get; set; }

    internal void UpdateUserinfo()
    {
      _userinfo = null;
      IsUserinfoUpdated = false;
      // Clearing the field first makes the getter fetch again at once, on the calling thread.
      _userinfo = Userinfo;
    }

    #endregion

    internal bool IsAuthorized()
    {
      return ExistsExternalCommonData(ExternalParamAccessToken);
    }

    #region Handlers

    private void OnInitializeAuthorization(object sender, EventArgs e)
    {
      // Assigning null raises PropertyChanged when a value was cached, and the next read fetches
      // fresh data.
      Userinfo = null;
      IsSet = EvaluateIsSet(Configuration);
    }

    private void OnConfigurationPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if (e.PropertyName == "Path")
      {
        IsSet = EvaluateIsSet(Configuration);
      }
    }

    #endregion

    #region IsSet

    private bool EvaluateIsSet(GoogleDriveDestinationConfiguration configuration)
    {
      try
      {
        // The configuration counts as set when it is authorized or has a non-empty Path; any
        // exception while checking counts as not set.
        return IsAuthorized() || !string.IsNullOrEmpty(configuration.Path);
      }
      catch (Exception)
      {
        return false;
      }
    }

    #endregion

    #region MaxFileSize

    public const int MinimumChunkSize = 262144;
    /// <summary>
    /// Bytes per megabyte, used by the configuration control to convert between the MB shown to the
    /// user and the bytes stored.
    /// </summary>
    internal const int Mb = 1048576;

    internal void SetMaxFileSize(long? value)
    {
      // Assigns through the inherited MaxFileSize property rather than writing _maxFileSize
      // directly.
      MaxFileSize = value;
    }

    protected override long? DoGetMaxFileSize()
    {
      return _maxFileSize;
    }

    protected override void DoSetMaxFileSize(long? value)
    {
      _maxFileSize = value;
    }

    #endregion
  }
}
