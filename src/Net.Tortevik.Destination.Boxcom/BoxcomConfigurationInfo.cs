/*
 * Keeps the runtime state behind a Box destination configuration: the size limit, whether the
 * destination counts as set, and a cached user profile. It subscribes to the configuration's Path
 * changes and authorization event so that IsSet stays current. It decides authorization by
 * checking whether an access token is held in the external common data store. The user profile is
 * loaded on demand through a Provider and shared under a lock until SetUserInfo replaces or clears
 * it.
 */
using System;
using Newtonsoft.Json.Linq;
using Net.Tortevik.Destination.Boxcom.Business;
using Net.Tortevik.Destination.Core;
using Net.Tortevik.Destination.Settings.Defaults;

namespace Net.Tortevik.Destination.Boxcom
{
	public class BoxcomConfigurationInfo : ConfigurationInfoBase<BoxcomDestinationConfiguration>
	{
		/// <summary>
		/// 100 MiB, 104857600 bytes, the same figure as the MaxFileSize attribute default.
		/// </summary>
		public const long DefaultMaxFileSize = 100L * Mb;

		/// <summary>
		/// Tokens that expire sooner than this are refreshed before use. For example, a token
		/// expiring at 10:10 UTC and checked at 10:00 has 10 minutes left, which is under 15, so a
		/// refresh is requested.
		/// </summary>
		public static readonly TimeSpan RefreshTokenTimeAlert = TimeSpan.FromMinutes(15);

		private long? _maxFileSize;
		/// <summary>
		/// Volatile so that the unlocked null check in GetUserInfo sees a profile published by
		/// another thread.
		/// </summary>
		private volatile BoxUserInfo _userInfo;

		private readonly object _syncRoot;

		#region Application keys
		internal const string ApiKey = "YOUR_API_KEY";
		internal const string ClientId = "YOUR_CLIENT_ID";
		internal const string ClientSecret = "YOUR_CLIENT_SECRET";
		#endregion

		#region Settings parameters
		/// <summary>
		/// SaveAuthToken stores the token parts under these keys and LoadAuthToken reads them back;
		/// IsAuthorized tests only the access-token key.
		/// </summary>
		internal const string ExternalParamAccessToken = "Info.AccessToken";
		internal const string ExternalParamRefreshToken = "Info.RefreshToken";
		internal const string ExternalParamAccessTokenExpirationUtc = "Info.AccessTokenExpirationUtc";
		internal const string ExternalParamAccessTokenIssueDateUtc = "Info.AccessTokenIssueDateUtc";
		#endregion

		internal const int Mb = 1024 * 1024;

		public BoxcomConfigurationInfo(BoxcomDestinationConfiguration configuration)
			: base(configuration)
		{
			_syncRoot = new object();
		}

		protected override void DoSetMaxFileSize(long? value)
		{
			_maxFileSize = value;
		}

		protected override long? DoGetMaxFileSize()
		{
			return _maxFileSize;
		}

		internal void SetMaxFileSize(long? value)
		{
			MaxFileSize = value;
		}

		protected override void SetConfiguration(IDestinationConfiguration configuration)
		{
			configuration.PropertyChanged += ConfigurationPropertyChanged;

			var boxcomConfiguration = configuration as BoxcomDestinationConfiguration;
			IsSet = EvaluateIsSet(boxcomConfiguration);
			boxcomConfiguration.InitializeAuthorization += OnInitializeAuthorization;
		}

		protected override void DropConfiguration(IDestinationConfiguration configuration)
		{
			configuration.PropertyChanged -= ConfigurationPropertyChanged;

			var boxcomConfiguration = configuration as BoxcomDestinationConfiguration;
			boxcomConfiguration.InitializeAuthorization -= OnInitializeAuthorization;
		}

		private void ConfigurationPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "Path")
			{
				var configuration = sender as BoxcomDestinationConfiguration;
				IsSet = EvaluateIsSet(configuration);
			}
		}

		private void OnInitializeAuthorization(object sender, EventArgs e)
		{
			IsSet = true;
		}

		/// <summary>
		/// The destination counts as set when it is authorized or a path has been chosen. Any
		/// exception from these lookups yields false instead of reaching the event raiser.
		/// </summary>
		private bool EvaluateIsSet(BoxcomDestinationConfiguration configuration)
		{
			try
			{
				return IsAuthorized() || !string.IsNullOrEmpty(configuration.Path);
			}
			catch (Exception)
			{
				return false;
			}
		}

		internal bool IsAuthorized()
		{
			return ExistsExternalCommonData(ExternalParamAccessToken);
		}

		public BoxUserInfo GetUserInfo()
		{
			if (_userInfo == null)
			{
				// The token is fetched before the lock is taken, because GetAuthToken may refresh
				// over the network and take the configuration's own lock.
				var authToken = Configuration.GetAuthToken();

				lock (_syncRoot)
				{
					if (_userInfo == null)
					{
						// The provider captures this one token, which is used only for this
						// profile request.
						var provider = new Provider(() => authToken);
						_userInfo = provider.GetUserInfo();
					}
				}
			}

			return _userInfo;
		}

		internal void SetUserInfo(BoxUserInfo userInfo)
		{
			lock (_syncRoot)
			{
				_userInfo = userInfo;
			}
		}

		internal bool IsUserInfoDefined
		{
			get { return _userInfo != null; }
		}
	}
}
