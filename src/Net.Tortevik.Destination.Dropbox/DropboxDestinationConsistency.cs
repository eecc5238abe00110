/*
 * Reports whether the Dropbox account is signed in as a consistency error. Each check adds one
 * shared error message while the configuration is not authorized and removes it once it is.
 */
using Net.Tortevik.Destination.Core;
using Net.Tortevik.Destination.Dropbox.Resources;

namespace Net.Tortevik.Destination.Dropbox
{
	public class DropboxDestinationConsistency : DestinationConsistencyBase
	{
		public const string ConsistencyCodeUnauthorizied = "auth";

		private static IConsistencyMessage _unauthoriziedMessage;

		public DropboxDestinationConsistency(IBackupDestination destination)
			: base(destination)
		{
		}

		/// <summary>
		/// Adds the unauthorized error while the account is not signed in and removes it once it is.
		/// </summary>
		protected override void DoCheckConsistency()
		{
			var configurationInfo = (DropboxConfigurationInfo)Destination.Configuration.ConfigurationInfo;
			AssertConsistency(configurationInfo.IsAuthorized(), UnauthoriziedMessage);
		}

		private static IConsistencyMessage UnauthoriziedMessage
		{
			// The message is created lazily once and shared through a static field, so every check
			// adds and removes the same message object.
			get { return _unauthoriziedMessage ?? (_unauthoriziedMessage = new DefaultConsistencyMessage(ConsistencyCodeUnauthorizied, ConsistencyType.Error, LocalStrings.ConsistencyUnauthorized, 1)); }
		}

		private void AssertConsistency(bool consistency, IConsistencyMessage message)
		{
			if (consistency)
			{
				RemoveMessage(message);
			}
			else
			{
				AddMessage(message);
			}
		}
	}
}
