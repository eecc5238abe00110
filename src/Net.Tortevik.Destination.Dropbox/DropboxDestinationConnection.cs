using System;
using Net.Tortevik.Destination.Core;
using Net.Tortevik.Destination.Dropbox.Business;
using Net.Tortevik.Destination.Dropbox.Resources;
using Spring.Social.Dropbox.Api;
using Spring.Social.Dropbox.Api.Impl;

namespace Net.Tortevik.Destination.Dropbox
{
	public class DropboxDestinationConnection : DestinationConnectionBase
	{
		public DropboxDestinationConnection(IBackupDestination destination)
			: base(destination)
		{
		}

		/// <summary>
		/// A configuration holding only the older OAuth1 token and secret gets its OAuth2 token
		/// here, as on the profile page, so a job runs without the settings dialog.
		/// </summary>
		protected override void OpenConnection()
		{
			try
			{
				var configuration = (DropboxDestinationConfiguration)Destination.Configuration;
				if ((configuration.Auth2Token == null || string.IsNullOrEmpty(configuration.Auth2Token.AccessToken))
					&& !string.IsNullOrEmpty(configuration.AccessToken))
				{
					var template = new DropboxTemplate(AppData.GetAppKey(), AppData.GetAppSecret(), configuration.AccessToken, configuration.AccessSecret, AccessLevel.Full);
					configuration.Auth2Token = DropboxAuthorization.GetTokenFromOAuth1(template);
				}

				Template = new DropboxTemplate(configuration.Auth2Token != null ? configuration.Auth2Token.AccessToken : null);
			}
			catch (Exception ex)
			{
				// Any failure is wrapped with one code so the host sees a single connection error.
				throw new DestinationException(MessageCodes.InitializationError, LocalStrings.ConnectionOpeningError, ex, true);
			}
		}

		protected override void CloseConnection()
		{
			Template = null;
		}

		/// <summary>
		/// The Dropbox calls of the open connection.
		/// </summary>
		internal DropboxTemplate Template { get; private set; }
	}
}
