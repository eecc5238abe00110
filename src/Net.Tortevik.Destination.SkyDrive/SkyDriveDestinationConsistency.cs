/*
 * Reports whether a OneDrive destination is authorized. DoCheckConsistency adds the auth error
 * message when no access token is stored and removes it once a token exists. The message is
 * created once and kept in a static field, so every instance adds and removes the same object.
 */
using Net.Tortevik.Destination.Core;
using Net.Tortevik.Destination.SkyDrive.Resources;

namespace Net.Tortevik.Destination.SkyDrive
{
	public class SkyDriveDestinationConsistency : DestinationConsistencyBase
	{
		public const string ConsistencyCodeUnauthorizied = "auth";

		private static IConsistencyMessage _unauthoriziedMessage;

		public SkyDriveDestinationConsistency(IBackupDestination destination)
			: base(destination)
		{
		}

		protected override void DoCheckConsistency()
        {
			var configurationInfo = (SkyDriveConfigurationInfo)Destination.Configuration.ConfigurationInfo;
			AssertConsistency(configurationInfo.IsAuthorized(), UnauthoriziedMessage);
        }

		private static IConsistencyMessage UnauthoriziedMessage
		{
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
