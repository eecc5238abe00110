/*
 * Manages OAuth2 authorization and the Drive service for one Google Drive destination.
 * OpenConnection builds a DriveService whose authenticator calls back GetAuthorization. That
 * method takes the in-memory AuthorizationState or loads the tokens from the configuration info's
 * external common data, then force-refreshes them and saves any renewed tokens.
 * CreateAuthorization starts a fresh interactive authorization: a subscriber to
 * OnInitializeAuthorization receives the authorization URL and supplies the resulting state, which
 * is saved before the configuration's InitializeAuthorization event is raised. CloseConnection
 * drops the service and the cached state, so the next open starts again from the stored tokens.
 */
using System;
using System.Globalization;
using NLog;
using DotNetOpenAuth.OAuth2;
using Google.Apis.Authentication;
using Google.Apis.Authentication.OAuth2;
using Google.Apis.Authentication.OAuth2.DotNetOpenAuth;
using Google.Apis.Drive.v2;
using Google.Apis.Oauth2.v2;
using Google.Apis.Services;
using Google.Apis.Util;
using Net.Tortevik.Destination.Core;

namespace Com.Tortevik.Destination.GoogleDrive
{
	public class GoogleDriveDestinationConnection : DestinationConnectionBase
	{
		/// <summary>
		/// Ten-minute span given to RefreshToken on a non-forced refresh.
		/// </summary>
		private static readonly TimeSpan LifeExceed = new TimeSpan(0, 0, 10, 0);
		/// <summary>
		/// One client is shared by all connections. volatile lets the double-checked lock in Client
		/// publish the instance safely to other threads.
		/// </summary>
		private static volatile NativeApplicationClient _client;
		private static readonly object SyncRoot = new object();

		public GoogleDriveDestinationConnection(IBackupDestination destination) : base(destination)
		{
		}

		#region Connection

		protected override void OpenConnection()
		{
			if (GetConfiguration().TraceLog)
			{
				Destination.Logger.LogDebug(
					$"{Destination.Name} \tOpen connection");
			}
			DriveService = CreateDriveService();
		}

		protected override void CloseConnection()
		{
			if (GetConfiguration().TraceLog)
			{
				Destination.Logger.LogDebug(
					$"{Destination.Name} \tClose connection");
			}
			DriveService = null;
			AuthorizationState = null;
		}

		/// <summary>
		/// Always requests a connection reset.
		/// </summary>
		protected override bool DoGetIsResetConnection()
		{
			return true;
		}

		#endregion

		#region Service

		internal DriveService CreateDriveService()
		{
			if (GetConfiguration().TraceLog)
			{
				Destination.Logger.LogDebug(
					$"{Destination.Name} \tCreate Google Drive service");
			}
			// GetAuthorization is passed as the authenticator's callback, so each authorization
			// the service needs goes through loading, refresh and saving.
			var authenticator = new OAuth2Authenticator<NativeApplicationClient>(Client, GetAuthorization);
			return new DriveService(new BaseClientService.Initializer { Authenticator = authenticator });
		}

		internal static NativeApplicationClient Client
		{
			get
			{
				if (_client == null)
				{
					lock (SyncRoot)
					{
						// Checked again under the lock because another thread may have created the
						// client between the first check and taking the lock.
						if (_client == null)
						{
							_client = new NativeApplicationClient(GoogleAuthenticationServer.Description)
							{
								ClientIdentifier = "YOUR_CLIENT_ID.apps.googleusercontent.com",
								ClientSecret = "YOUR_CLIENT_SECRET",
							};
						}
					}
				}
				return _client;
			}
		}

		internal IAuthorizationState CreateAuthorization()
		{
			IAuthorizationState state;
			var logger = Logger;
			logger.Debug("CreateAuthorization");
			try
			{
				var configuration = GetConfiguration();
				if (configuration.TraceLog)
				{
					Destination.Logger.LogDebug(
						$"{Destination.Name} \tCreate authorization");
				}

				// Drive access plus the user profile scope; LoadAuthorizationState rebuilds a
				// state with the same two scopes.
				var driveScope = DriveService.Scopes.Drive.GetStringValue();
				var oauth2Scope = Oauth2Service.Scopes.UserinfoProfile.GetStringValue();
				var authState = new AuthorizationState(new[] {driveScope, oauth2Scope})
				{
					Callback = new Uri(NativeApplicationClient.OutOfBandCallbackUrl)
				};

				var client = Client;
				logger.Trace("{0}. Requesting the user authorization...", "CreateAuthorization");
				// RequestUserAuthorization yields the URL the user must visit. A subscriber is
				// expected to finish the exchange and set Result, and a null Result ends in error
				// 6001.
				var eventArgs = new InitializeAuthorizationEventArgs(client.RequestUserAuthorization(authState),
					client, authState);
				RaiseOnInitializeAuthorization(eventArgs);
				state = eventArgs.Result;
				if (state == null)
				{
					var exception = new DestinationException(6001, 
						"Cannot create Google Drive authorization instance");
					if (configuration.TraceLog)
					{
						Destination.Logger.LogError(exception);
					}
					throw exception;
				}
				AuthorizationState = state;
				logger.Trace("{0}. Save the authorization result...", "CreateAuthorization");
				SaveAuthorizationState(state);
				
				// Lets the destination re-evaluate its text now that new tokens are stored.
				configuration.RaiseInitializeAuthorization(EventArgs.Empty);
			}
			catch (Exception exception)
			{
				logger.ErrorException("CreateAuthorization", exception);
				throw;
			}
			logger.Debug("{0}. Return. AccessTokenIssueDateUtc: \"{1}\"; AccessTokenExpirationUtc: \"{2}\"", 
				"CreateAuthorization", state.AccessTokenIssueDateUtc, state.AccessTokenExpirationUtc);
			return state;
		}

		#region Events

		internal event EventHandler<InitializeAuthorizationEventArgs> OnInitializeAuthorization;

		private void RaiseOnInitializeAuthorization(InitializeAuthorizationEventArgs e)
		{
			OnInitializeAuthorization?.Invoke(this, e);
		}

		#endregion

		private void SaveAuthorizationState(IAuthorizationState authState)
		{
			var logger = Logger;
			logger.Debug("SaveAuthorizationState");
			try
			{
				var configuration = GetConfiguration();
				if (configuration.TraceLog)
				{
					Destination.Logger.LogDebug(
						$"{Destination.Name} \tSave authorization state");
				}
				// A null state writes nothing and only logs a warning.
				if (authState == null)
				{
					if (configuration.TraceLog)
					{
						Destination.Logger.LogWarning(
							$"{Destination.Name} \tAuthorization state is null");
					}
					return;
				}
				var configurationInfo = Destination.Configuration.ConfigurationInfo;
				configurationInfo.SaveExternalCommonData("Info.AccessToken",
					authState.AccessToken);
				if (authState.AccessTokenExpirationUtc != null)
				{
					// Timestamps are written to the second with literal separators and no offset.
					// DateTime.Parse in LoadAuthorizationState reads them back with an unspecified
					// kind.
					configurationInfo.SaveExternalCommonData("Info.AccessTokenExpirationUtc",
						authState.AccessTokenExpirationUtc.Value.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss"));
				}
				if (authState.AccessTokenIssueDateUtc != null)
				{
					configurationInfo.SaveExternalCommonData("Info.AccessTokenIssueDateUtc",
						authState.AccessTokenIssueDateUtc.Value.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss"));
				}
				configurationInfo.SaveExternalCommonData("Info.RefreshToken",
					authState.RefreshToken);
			}
			catch (Exception exception)
			{
				logger.ErrorException("SaveAuthorizationState", exception);
				throw;
			}
			logger.Debug("{0}. Return", "SaveAuthorizationState");
		}

		private IAuthorizationState LoadAuthorizationState()
		{
			IAuthorizationState state;
			var logger = Logger;
			logger.Debug("LoadAuthorizationState");
			try
			{
				var configuration = GetConfiguration();
				if (configuration.TraceLog)
				{
					Destination.Logger.LogDebug(
						$"{Destination.Name} \tLoad authorization state");
				}
				var configurationInfo = Destination.Configuration.ConfigurationInfo;
				var refreshToken = configurationInfo.LoadExternalCommonData("Info.RefreshToken",
					string.Empty);
				// A missing refresh or access token returns null, which the callers turn into the
				// not-authorized error.
				if (string.IsNullOrEmpty(refreshToken))
				{
					Destination.Logger.LogError($"{Destination.Name}: Cannot load refresh token");
					return null;
				}
				var accessToken = configurationInfo.LoadExternalCommonData("Info.AccessToken",
					string.Empty);
				if (string.IsNullOrEmpty(accessToken))
				{
					Destination.Logger.LogError($"{Destination.Name}: Cannot load access token");
					return null;
				}
				var expiration = configurationInfo.LoadExternalCommonData("Info.AccessTokenExpirationUtc",
					string.Empty);
				var issue = configurationInfo.LoadExternalCommonData("Info.AccessTokenIssueDateUtc",
					string.Empty);
				var driveScope = DriveService.Scopes.Drive.GetStringValue();
				var oauth2Scope = Oauth2Service.Scopes.UserinfoProfile.GetStringValue();
				state = new AuthorizationState(new[] {driveScope, oauth2Scope})
				{
					AccessToken = accessToken,
					RefreshToken = refreshToken,
					Callback = new Uri(NativeApplicationClient.OutOfBandCallbackUrl),
					AccessTokenExpirationUtc = !string.IsNullOrEmpty(expiration) ? 
						(DateTime?) DateTime.Parse(expiration) : null,
					AccessTokenIssueDateUtc = !string.IsNullOrEmpty(issue) ? 
						(DateTime?) DateTime.Parse(issue) : null
				};
				AuthorizationState = state;
			}
			catch (Exception exception)
			{
				logger.ErrorException("LoadAuthorizationState", exception);
				throw;
			}
			logger.Debug("{0}. Return. AccessTokenIssueDateUtc: \"{1}\"; AccessTokenExpirationUtc: \"{2}\"", 
				"LoadAuthorizationState", state.AccessTokenIssueDateUtc, state.AccessTokenExpirationUtc);
			return state;
		}

		private bool RefreshAuthorization(NativeApplicationClient client, IAuthorizationState state, bool forcibly)
		{
			bool refreshed;
			var logger = Logger;
			logger.Debug("RefreshAuthorization");
			try
			{
				var configuration = GetConfiguration();
				// Uses the given state, falling back to the stored tokens.
				var authState = state ?? LoadAuthorizationState();
				if (authState == null)
				{
					var exception = new InvalidOperationException(
						Resources.LocalStrings.GoogleDriveDestinationNotAuthorized);
					if (configuration.TraceLog)
					{
						Destination.Logger.LogError(exception);
					}
					throw exception;
				}
				// A forced refresh passes the token's own lifetime, so issued at 10:00 and
				// expiring at 11:00 gives one hour; when either time is missing it also uses one
				// hour. A non-forced refresh passes LifeExceed. The client's RefreshToken uses
				// this span to decide whether to renew.
				refreshed = forcibly ? 
					client.RefreshToken(authState, authState.AccessTokenExpirationUtc != null && authState.AccessTokenIssueDateUtc != null ? 
						authState.AccessTokenExpirationUtc.Value - authState.AccessTokenIssueDateUtc.Value : 
						new TimeSpan(0, 1, 0, 0)) :
					client.RefreshToken(authState, LifeExceed);
				if (refreshed)
				{
					if (configuration.TraceLog)
					{
						Destination.Logger.LogInfo(
							$"{Destination.Name} \tThe authorization token was updated. " +
							$@"New expiration time is ""{
									authState.AccessTokenExpirationUtc?.ToLocalTime().ToString(CultureInfo.InvariantCulture) ??
									"null"}""");
					}
					// Only renewed tokens are written back; an unchanged state is just cached
					// below.
					SaveAuthorizationState(authState);
				}
				AuthorizationState = authState;
			}
			catch (Exception exception)
			{
				logger.ErrorException("RefreshAuthorization", exception);
				throw;
			}
			logger.Debug("{0}. Return: \"{1}\"", "RefreshAuthorization", refreshed);
			return refreshed;
		}

		/// <summary>
		/// With no cached state, RefreshAuthorization falls back to the stored tokens.
		/// </summary>
		internal bool ForceRefreshAuthorization(bool forcibly)
		{
			return RefreshAuthorization(Client, AuthorizationState, forcibly);
		}

		internal IAuthorizationState GetAuthorization(NativeApplicationClient client)
		{
			var logger = Logger;
			logger.Debug("GetAuthorization");
			IAuthorizationState state;
			try
			{
				var configuration = GetConfiguration();
				state = AuthorizationState ?? LoadAuthorizationState();
				if (state == null)
				{
					throw new InvalidOperationException(
						Resources.LocalStrings.GoogleDriveDestinationNotAuthorized);
				}
				// Every time the authenticator asks for authorization, a forced refresh runs; its
				// result is not checked, so a non-renewed state is still returned.
				RefreshAuthorization(client, state, true);
				if (configuration.TraceLog)
				{
					var expiration = state.AccessTokenExpirationUtc?.ToLocalTime().
						ToString(CultureInfo.InvariantCulture) ?? "null";
					Destination.Logger.LogDebug(
						$"{Destination.Name} \tGetting authorization with expiration time \"{expiration}\"");
				}
			}
			catch (Exception exception)
			{
				logger.ErrorException("GetAuthorization", exception);
				throw;
			}
			logger.Debug("{0}. Return. AccessTokenIssueDateUtc: \"{1}\"; AccessTokenExpirationUtc: \"{2}\"", 
				"LoadAuthorizationState", state.AccessTokenIssueDateUtc, state.AccessTokenExpirationUtc);
			return state;
		}

		#endregion

		internal IAuthorizationState AuthorizationState { get; private set; }
		internal DriveService DriveService { get; private set; }
		/// <summary>
		/// Returns null when the destination's configuration is of another type, and callers then
		/// throw on access.
		/// </summary>
		private GoogleDriveDestinationConfiguration GetConfiguration()
		{
			return Destination.Configuration as GoogleDriveDestinationConfiguration;
		}

		/// <summary>
		/// Looks up the class logger on every access.
		/// </summary>
		private static Logger Logger => LogManager.GetCurrentClassLogger();
	}
}
