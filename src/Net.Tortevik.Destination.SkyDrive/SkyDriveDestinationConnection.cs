using System;
using NLog;
using Net.Tortevik.Destination.SkyDrive.Business;
using Net.Tortevik.Destination.SkyDrive.Resources;
using Net.Tortevik.Destination.Core;

namespace Net.Tortevik.Destination.SkyDrive
{
	public class SkyDriveDestinationConnection : DestinationConnectionBase
	{
		private AuthInfo _authInfo;
		private Provider _provider;

		public SkyDriveDestinationConnection(IBackupDestination destination)
			: base(destination)
		{
		}

		/// <summary>
		/// The auth info and provider are set only when none is cached; a second open keeps them.
		/// </summary>
		protected override void OpenConnection()
		{
			var logger = Log;

			logger.Debug("OpenConnection");
			try
			{
				if (GetAuthInfo() == null)
				{
					logger.Trace("OpenConnection. Auth info is null.");

					var configuration = (SkyDriveDestinationConfiguration)Destination.Configuration;
					// A null auth info here leaves the connection without one; later calls go back
					// to the configuration.
					SetAuthInfo(configuration.GetAuthInfo());

					Provider = new Provider(GetAuthInfo);
				}
				else
				{
					logger.Trace("OpenConnection. Auth info is specified.");
				}
			}
			catch (Exception ex)
			{
				logger.ErrorException("OpenConnection", ex);
				// Any failure is wrapped with code 8001 so the host sees a single connection
				// error.
				throw new DestinationException(MessageCodes.InitializationError, LocalStrings.ConnectionOpeningError, ex, true);
			}
		}

		protected override void CloseConnection()
		{
			var logger = Log;

			logger.Debug("CloseConnection");
			try
			{
				SetAuthInfo(null);
				Provider = null;
			}
			catch (Exception ex)
			{
				logger.ErrorException("CloseConnection", ex);
				throw new DestinationException(MessageCodes.FinalizationError, LocalStrings.ConnectionClosingError, ex, true);
			}
		}

		#region Authorization
		/// <summary>
		/// With a cached auth info, refreshes and saves it when near expiry; otherwise defers to
		/// the configuration, which refreshes under its own lock.
		/// </summary>
		internal AuthInfo GetAuthInfo()
		{
			var logger = Log;

			logger.Debug("GetAuthInfo");
			var result = _authInfo;
			if (result != null)
			{
				logger.Trace("GetAuthInfo. Auth info is specified.");

				if (result.AccessTokenExpirationUtc - DateTime.UtcNow < SkyDriveConfigurationInfo.RefreshTokenTimeAlert)
				{
					logger.Trace("GetAuthInfo. Refreshing the token...");
					result = AuthInfo.RequestRefresh(result);

					var configuration = (SkyDriveDestinationConfiguration)Destination.Configuration;
					logger.Trace("GetAuthInfo. Saving the new token...");
					configuration.SaveAuthInfo(result);

					// Cached only after a successful save, so a failed save leaves the old token
					// in place.
					_authInfo = result;
				}
				else
				{
					logger.Trace("GetAuthInfo. The token is still valid.");
				}
			}
			else
			{
				logger.Trace("GetAuthInfo. Auth info is not specified. Getting from configuration...");
				result = ((SkyDriveDestinationConfiguration)Destination.Configuration).GetAuthInfo();
			}

			return result;
		}

		internal void SetAuthInfo(AuthInfo value)
		{
			_authInfo = value;
		}

		internal Provider Provider
		{
			get
			{
				// Without an open connection a fresh provider is built each call, still reading
				// the auth info through GetAuthInfo.
				return _provider ?? new Provider(GetAuthInfo);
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
