/*
 * Opens and closes a Box connection by caching an auth token from the destination configuration
 * and building a Provider that asks this connection for a token on each use. While a token is
 * cached, GetAuthToken refreshes it when less than 15 minutes remain and saves the result back to
 * the configuration. Without a cached token it uses the configuration's own load and refresh.
 * Closing clears both the token and the provider.
 */
using System;
using System.Net;
using NLog;
using Net.Tortevik.Destination.Boxcom.Business;
using Net.Tortevik.Destination.Boxcom.Resources;
using Net.Tortevik.Destination.Core;
using Net.Tortevik.Destination.Utils;

namespace Net.Tortevik.Destination.Boxcom
{
	public class BoxcomDestinationConnection : DestinationConnectionBase
	{
		private AuthToken _authToken;
		private Provider _provider;

		public BoxcomDestinationConnection(IBackupDestination destination)
			: base(destination)
		{
		}

		protected override void OpenConnection()
		{
			var logger = Log;

			logger.Debug("OpenConnection");
			try
			{
				// Opening again while a token is cached keeps the existing token and provider.
				if (_authToken == null)
				{
					logger.Trace("OpenConnection. Auth token is null.");

					var configuration = (BoxcomDestinationConfiguration)Destination.Configuration;
					SetAuthToken(configuration.GetAuthToken());

					// The provider gets the method rather than the token, so each request passes
					// through the refresh check.
					Provider = new Provider(GetAuthToken);
				}
				else
				{
					logger.Trace("OpenConnection. Auth token is specified.");
				}
			}
			catch (Exception ex)
			{
				logger.ErrorException("OpenConnection", ex);
				// Any failure, including a failed refresh request, is logged and rethrown as an
				// initialization DestinationException.
				throw new DestinationException(MessageCodes.InitializationError, LocalStrings.ConnectionOpeningError, ex, true);
			}
		}

		protected override void CloseConnection()
		{
			var logger = Log;

			logger.Debug("CloseConnection");
			try
			{
				SetAuthToken(null);
				Provider = null;
			}
			catch (Exception ex)
			{
				logger.ErrorException("CloseConnection", ex);
				throw new DestinationException(MessageCodes.FinalizationError, LocalStrings.ConnectionClosingError, ex, true);
			}
		}

		#region Authorization
		internal AuthToken GetAuthToken()
		{
			var logger = Log;

			logger.Debug("GetAuthToken");
			var result = _authToken;
			if (result != null)
			{
				logger.Trace("GetAuthToken. Auth token is specified.");

				var utcNow = DateTime.UtcNow;
				if (result.AccessTokenExpirationUtc - utcNow < BoxcomConfigurationInfo.RefreshTokenTimeAlert)
				{
					logger.Trace("GetAuthToken. Refreshing the token...");
					result = AuthToken.RequestRefresh(result);

					var configuration = (BoxcomDestinationConfiguration)Destination.Configuration;
					logger.Trace("GetAuthToken. Saving the new token...");
					configuration.SaveAuthToken(result);
					
					_authToken = result;
				}
				else
				{
					logger.Trace("GetAuthToken. The token is still valid.");
				}
			}
			else
			{
				logger.Trace("GetAuthToken. Auth token is not specified. Getting from configuration...");
				// This token is returned but not cached, so the next call reads the configuration
				// again.
				result = ((BoxcomDestinationConfiguration)Destination.Configuration).GetAuthToken();
			}

			return result;
		}

		internal void SetAuthToken(AuthToken value)
		{
			_authToken = value;
		}

		internal AuthToken FetchAuthorization()
		{
			var result = GetAuthToken();
			if (result == null)
			{
				result = ((BoxcomDestinationConfiguration)Destination.Configuration).GetAuthToken();
			}
			return result;
		}

		internal Provider Provider
		{
			get
			{
				// With no open connection, each read returns a new Provider bound to GetAuthToken.
				return _provider ?? new Provider(GetAuthToken);
			}
			private set { _provider = value; }
		}
		#endregion

		private static Logger Log
		{
			get { return LogManager.GetCurrentClassLogger(); }
		}
	}
}
