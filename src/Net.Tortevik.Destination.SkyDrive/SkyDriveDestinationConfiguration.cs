/*
 * Holds a OneDrive destination's settings. The target Path and MaxFileSize are XML attributes,
 * while OAuth tokens are kept as external common data through the SkyDriveConfigurationInfo that
 * this class creates. SaveAuthInfo writes the access token, the refresh token and two dates under
 * fixed keys, and LoadAuthInfo reads them back. GetAuthInfo returns null unless both tokens are
 * present, and refreshes the tokens when expiry is less than RefreshTokenTimeAlert away.
 * RaiseInitializeAuthorization drops the cached user info before notifying listeners. MaxFileSize
 * lives in the configuration info rather than in a field, so both objects report the same value.
 */
using System;
using System.Windows.Forms;
using System.Xml.Serialization;
using Newtonsoft.Json.Linq;
using Net.Tortevik.Destination.SkyDrive.Business;
using Net.Tortevik.Destination.SkyDrive.Controls;
using Net.Tortevik.Destination.SkyDrive.Resources;
using Net.Tortevik.Destination.Core;
using Net.Tortevik.Destination.Settings.Defaults;

namespace Net.Tortevik.Destination.SkyDrive
{
	public class SkyDriveDestinationConfiguration : DestinationConfigurationBase
	{
		private string _path;
		private readonly object _syncRoot;

		public SkyDriveDestinationConfiguration()
		{
			_syncRoot = new object();
			// Only the parameterless constructor sets defaults. The id constructor used by
			// CreateClone leaves _path null and sets no max size; CopyTo fills them afterwards.
			InitializeInstance(this);
		}

		public SkyDriveDestinationConfiguration(Guid destinationId)
		{
			_syncRoot = new object();
			DestinationId = destinationId;
		}

		private static void InitializeInstance(SkyDriveDestinationConfiguration configuration)
		{
			configuration._path = String.Empty;
			((SkyDriveConfigurationInfo)configuration.ConfigurationInfo).SetMaxFileSize(SkyDriveConfigurationInfo.DefaultMaxFileSize);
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
				// Only a real change raises PropertyChanged. Both the destination and the
				// configuration info listen for "Path" to recompute their state.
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
				var configurationInfo = (SkyDriveConfigurationInfo)ConfigurationInfo;
				if (configurationInfo.MaxFileSize != value)
				{
					// Zero is stored as null, so a size of 0 and no size are kept alike.
					configurationInfo.SetMaxFileSize(value != 0 ? value : (long?)null);
					RaisePropertyChanged("MaxFileSize");
				}
			}
		}

		public override string Name
		{
			get
			{
				return LocalStrings.SkyDriveConfigurationName;
			}
		}

		internal event EventHandler<EventArgs> InitializeAuthorization;

		internal void RaiseInitializeAuthorization(EventArgs e)
		{
			((SkyDriveConfigurationInfo)ConfigurationInfo).SetUserInfo(null);
			// Cached user info was cleared just above, so handlers that rebuild the display text
			// read user info from the new tokens.
			var eh = InitializeAuthorization;
			if (eh != null)
			{
				eh(this, e);
			}
		}

		protected override IConfigurationInfo<IDestinationConfiguration> DoCreateConfigurationInfo()
		{
			return new SkyDriveConfigurationInfo(this);
		}

		protected override IBackupDestination DoCreateDestination()
		{
			return new SkyDriveDestination { Configuration = this };
		}

		protected override Control CreateConfigurationControl()
		{
			return new SkyDriveConfigurationControl();
		}

		protected override DestinationConfigurationBase CreateClone()
		{
			// Only the id is carried here; CopyTo then copies Path, MaxFileSize and any cached
			// user info.
			return new SkyDriveDestinationConfiguration(DestinationId);
		}

		public override void CopyTo(IDestinationConfiguration configuration)
		{
			base.CopyTo(configuration);

			((SkyDriveDestinationConfiguration)configuration).Path = Path;
			((SkyDriveDestinationConfiguration)configuration).MaxFileSize = MaxFileSize;
			var skyDriveConfigurationInfo = (SkyDriveConfigurationInfo)ConfigurationInfo;
			// User info is copied only when it is already cached, so cloning does not start a
			// provider lookup.
			if (skyDriveConfigurationInfo.IsUserInfoDefined)
			{
				((SkyDriveConfigurationInfo)configuration.ConfigurationInfo).SetUserInfo(skyDriveConfigurationInfo.GetUserInfo());
			}
		}

		#region Authorization
		/// <summary>
		/// Builds the auth info from the token reply and persists it in one step.
		/// </summary>
		internal AuthInfo SaveAuthInfo(JObject data)
		{
			var authInfo = new AuthInfo(data);
			SaveAuthInfo(authInfo);
			return authInfo;
		}

		internal void SaveAuthInfo(AuthInfo authInfo)
		{
			var configurationInfo = (SkyDriveConfigurationInfo)ConfigurationInfo;

			configurationInfo.SaveExternalCommonData(SkyDriveConfigurationInfo.ExternalParamAccessToken, authInfo.AccessToken);
			configurationInfo.SaveExternalCommonData(SkyDriveConfigurationInfo.ExternalParamRefreshToken, authInfo.RefreshToken);
			// Dates are written without zone, sortable to the second; LoadAuthInfo reads them
			// back with TryParse.
			configurationInfo.SaveExternalCommonData(SkyDriveConfigurationInfo.ExternalParamAccessTokenIssueDateUtc,
				authInfo.AccessTokenIssueDateUtc.ToString(@"yyyy'-'MM'-'dd'T'HH':'mm':'ss"));
			configurationInfo.SaveExternalCommonData(SkyDriveConfigurationInfo.ExternalParamAccessTokenExpirationUtc,
				authInfo.AccessTokenExpirationUtc.ToString(@"yyyy'-'MM'-'dd'T'HH':'mm':'ss"));
		}

		internal AuthInfo GetAuthInfo()
		{
			var result = LoadAuthInfo();
			// Without both tokens the configuration counts as unauthorized and null is returned,
			// so callers must handle null.
			if (string.IsNullOrEmpty(result.AccessToken)
				|| string.IsNullOrEmpty(result.RefreshToken))
			{
				result = null;
			}
			else if (result.AccessTokenExpirationUtc - DateTime.UtcNow < SkyDriveConfigurationInfo.RefreshTokenTimeAlert)
			{
				// Example: an expiry at 10:10 with the time now 10:00 leaves 10 minutes, under the
				// 15-minute alert, so a refresh runs. Inside the lock the data is loaded and
				// checked again. A caller that waited on another caller's refresh then reuses the
				// saved tokens instead of refreshing a second time.
				lock (_syncRoot)
				{
					result = LoadAuthInfo();
					if (result.AccessTokenExpirationUtc - DateTime.UtcNow < SkyDriveConfigurationInfo.RefreshTokenTimeAlert)
					{
						result = AuthInfo.RequestRefresh(result);
						// The refreshed info is saved before the lock is released, so the next
						// caller to take the lock sees the new expiry.
						SaveAuthInfo(result);
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Always returns an auth info; missing or unparsable dates become DateTime.MinValue,
		/// which looks expired and forces a refresh.
		/// </summary>
		private AuthInfo LoadAuthInfo()
		{
			var configurationInfo = (SkyDriveConfigurationInfo)ConfigurationInfo;
			var accessToken = configurationInfo.LoadExternalCommonData(SkyDriveConfigurationInfo.ExternalParamAccessToken, string.Empty);
			var refreshToken = configurationInfo.LoadExternalCommonData(SkyDriveConfigurationInfo.ExternalParamRefreshToken, string.Empty);
			var accessTokenIssueDateUtcStr = configurationInfo.LoadExternalCommonData(SkyDriveConfigurationInfo.ExternalParamAccessTokenIssueDateUtc, string.Empty);
			var accessTokenExpirationUtcStr = configurationInfo.LoadExternalCommonData(SkyDriveConfigurationInfo.ExternalParamAccessTokenExpirationUtc, string.Empty);

			DateTime accessTokenIssueDateUtc;
			// The stored text has no zone, so the parsed value has Kind Unspecified. GetAuthInfo
			// compares its ticks directly with DateTime.UtcNow.
			if (!DateTime.TryParse(accessTokenIssueDateUtcStr, out accessTokenIssueDateUtc))
			{
				accessTokenIssueDateUtc = DateTime.MinValue;
			}

			DateTime accessTokenExpirationUtc;
			if (!DateTime.TryParse(accessTokenExpirationUtcStr, out accessTokenExpirationUtc))
			{
				accessTokenExpirationUtc = DateTime.MinValue;
			}

			return new AuthInfo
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
