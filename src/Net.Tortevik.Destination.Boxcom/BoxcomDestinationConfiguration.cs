/*
 * Holds the Box destination's persisted settings, the target Path and MaxFileSize as XML
 * attributes. It also manages the access and refresh token pair kept in the external common data
 * store of its BoxcomConfigurationInfo. GetAuthToken loads the stored tokens, drops incomplete
 * ones and refreshes those close to expiry, then saves the refreshed token so later loads see it.
 * RaiseInitializeAuthorization clears the cached user profile before notifying listeners, so the
 * destination and info objects recompute from the new tokens. The class also creates its info
 * object, destination, settings control and clones.
 */
using System;
using System.ComponentModel;
using System.Net;
using System.Windows.Forms;
using System.Xml.Serialization;
using Newtonsoft.Json.Linq;
using Net.Tortevik.Destination.Boxcom.Business;
using Net.Tortevik.Destination.Boxcom.Controls;
using Net.Tortevik.Destination.Boxcom.Resources;
using Net.Tortevik.Destination.Core;
using Net.Tortevik.Destination.Settings.Defaults;

namespace Net.Tortevik.Destination.Boxcom
{
	public class BoxcomDestinationConfiguration : DestinationConfigurationBase
	{
		private string _path;
        private readonly object _syncRoot;

		public BoxcomDestinationConfiguration()
		{
			_syncRoot = new object();
            // Only this constructor applies defaults: an empty path and the 100 MiB size limit.
            InitializeInstance(this);
		}

		/// <summary>
		/// CreateClone uses this constructor. It skips InitializeInstance, so Path stays null and
		/// the size limit stays unset until CopyTo fills them.
		/// </summary>
		public BoxcomDestinationConfiguration(Guid destinationId)
		{
			_syncRoot = new object();
			DestinationId = destinationId;
		}

		private static void InitializeInstance(BoxcomDestinationConfiguration configuration)
		{
			configuration._path = String.Empty;
            ((BoxcomConfigurationInfo)configuration.ConfigurationInfo).SetMaxFileSize(BoxcomConfigurationInfo.DefaultMaxFileSize);
        }

		[XmlAttribute("Path")]
		public string Path
		{
			get
			{
				return _path;
			}
			set
			{
				if (_path != value)
				{
					_path = value;

					RaisePropertyChanged("Path");
				}
			}
		}

		[XmlAttribute("MaxFileSize")]
		[DefaultConfiguration("MaxFileSize", DefaultValue = "104857600")]
		public long? MaxFileSize
		{
			get
			{
				return ConfigurationInfo.MaxFileSize;
			}
			set
			{
				var configurationInfo = (BoxcomConfigurationInfo)ConfigurationInfo;
				if (configurationInfo.MaxFileSize != value)
				{
					// Zero is stored as null, so setting 0 reads back as null rather than 0.
					configurationInfo.SetMaxFileSize(value != 0 ? value : (long?)null);
					RaisePropertyChanged("MaxFileSize");
				}
			}
		}

		public override string Name
		{
			get
			{
				return LocalStrings.BoxcomConfigurationName;
			}
		}

		internal event EventHandler<EventArgs> InitializeAuthorization;

		internal void RaiseInitializeAuthorization(EventArgs e)
		{
			((BoxcomConfigurationInfo)ConfigurationInfo).SetUserInfo(null);
			// Copying the delegate to a local stops a concurrent unsubscribe from nulling it
			// between the check and the call.
			var eh = InitializeAuthorization;
			if (eh != null)
			{
				eh(this, e);
			}
		}

		protected override IConfigurationInfo<IDestinationConfiguration> DoCreateConfigurationInfo()
		{
			return new BoxcomConfigurationInfo(this);
		}

		protected override IBackupDestination DoCreateDestination()
		{
			return new BoxcomDestination { Configuration = this };
		}

		protected override Control CreateConfigurationControl()
		{
			return new BoxcomConfigurationControl();
		}

		protected override DestinationConfigurationBase CreateClone()
		{
			return new BoxcomDestinationConfiguration(DestinationId);
		}

		public override void CopyTo(IDestinationConfiguration configuration)
		{
			base.CopyTo(configuration);

			((BoxcomDestinationConfiguration)configuration).Path = Path;
			((BoxcomDestinationConfiguration)configuration).MaxFileSize = MaxFileSize;
			var boxcomConfigurationInfo = (BoxcomConfigurationInfo)ConfigurationInfo;
			// User info is copied only when it is already cached, so copying never triggers a
			// profile request.
			if (boxcomConfigurationInfo.IsUserInfoDefined)
			{
				((BoxcomConfigurationInfo)configuration.ConfigurationInfo).SetUserInfo(boxcomConfigurationInfo.GetUserInfo());
			}
		}

		#region Authorization
		internal AuthToken SaveAuthToken(JObject data)
		{
			var authToken = new AuthToken(data);
			SaveAuthToken(authToken);
			return authToken;
		}

		internal void SaveAuthToken(AuthToken authToken)
		{
			var configurationInfo = (BoxcomConfigurationInfo)ConfigurationInfo;

			configurationInfo.SaveExternalCommonData(BoxcomConfigurationInfo.ExternalParamAccessToken, authToken.AccessToken);
			configurationInfo.SaveExternalCommonData(BoxcomConfigurationInfo.ExternalParamRefreshToken, authToken.RefreshToken);
			// Dates are written to the second with no zone marker; LoadAuthToken reads them back
			// with DateTime.TryParse.
			configurationInfo.SaveExternalCommonData(BoxcomConfigurationInfo.ExternalParamAccessTokenIssueDateUtc,
				authToken.AccessTokenIssueDateUtc.ToString(@"yyyy'-'MM'-'dd'T'HH':'mm':'ss"));
			configurationInfo.SaveExternalCommonData(BoxcomConfigurationInfo.ExternalParamAccessTokenExpirationUtc,
				authToken.AccessTokenExpirationUtc.ToString(@"yyyy'-'MM'-'dd'T'HH':'mm':'ss"));
		}

		internal AuthToken GetAuthToken()
		{
			var result = LoadAuthToken();
			if (result != null)
			{
				// LoadAuthToken always returns an object, so a missing token shows up here as an
				// empty string and the result is turned into null.
				if (string.IsNullOrEmpty(result.AccessToken)
					|| string.IsNullOrEmpty(result.RefreshToken))
				{
					result = null;
				}
				else if (result.AccessTokenExpirationUtc - DateTime.UtcNow < BoxcomConfigurationInfo.RefreshTokenTimeAlert)
				{
					// The token is reloaded after the lock is taken. A thread that waited while
					// another refreshed then sees the new expiry and skips a second refresh.
					lock (_syncRoot)
					{
						result = LoadAuthToken();
						if (result != null && result.AccessTokenExpirationUtc - DateTime.UtcNow < BoxcomConfigurationInfo.RefreshTokenTimeAlert)
						{
							result = AuthToken.RequestRefresh(result);
							SaveAuthToken(result);
						}
					}
				}
			}

			return result;
		}

		private AuthToken LoadAuthToken()
		{
			var configurationInfo = (BoxcomConfigurationInfo)ConfigurationInfo;
			var accessToken = configurationInfo.LoadExternalCommonData(BoxcomConfigurationInfo.ExternalParamAccessToken, string.Empty);
			var refreshToken = configurationInfo.LoadExternalCommonData(BoxcomConfigurationInfo.ExternalParamRefreshToken, string.Empty);
			var accessTokenIssueDateUtcStr = configurationInfo.LoadExternalCommonData(BoxcomConfigurationInfo.ExternalParamAccessTokenIssueDateUtc, string.Empty);
			var accessTokenExpirationUtcStr = configurationInfo.LoadExternalCommonData(BoxcomConfigurationInfo.ExternalParamAccessTokenExpirationUtc, string.Empty);

			// A missing or unreadable date becomes DateTime.MinValue. With that expiry, expiry
			// minus now is far below 15 minutes, so GetAuthToken refreshes the token.
			var accessTokenIssueDateUtc = DateTime.MinValue;
			if (string.IsNullOrEmpty(accessTokenIssueDateUtcStr))
			{
				accessTokenIssueDateUtc = DateTime.MinValue;
			}
			else
			{
				if (!DateTime.TryParse(accessTokenIssueDateUtcStr, out accessTokenIssueDateUtc))
				{
					accessTokenIssueDateUtc = DateTime.MinValue;
				}
			}

			var accessTokenExpirationUtc = DateTime.MinValue;
			if (string.IsNullOrEmpty(accessTokenExpirationUtcStr))
			{
				accessTokenExpirationUtc = DateTime.MinValue;
			}
			else
			{
				if (!DateTime.TryParse(accessTokenExpirationUtcStr, out accessTokenExpirationUtc))
				{
					accessTokenExpirationUtc = DateTime.MinValue;
				}
			}

			return new AuthToken()
			{
				AccessToken = accessToken,
				RefreshToken = refreshToken,
				AccessTokenIssueDateUtc = accessTokenIssueDateUtc,
				AccessTokenExpirationUtc = accessTokenExpirationUtc
			};
		}
		#endregion
	}
}
