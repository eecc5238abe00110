/*
 * Checks a Google Drive backup destination's configuration and keeps its consistency messages
 * current. DoCheckConsistency always reports an authorization error or clears it. It then handles
 * a license warning, which is cleared in service mode and otherwise depends on the job's license
 * level. Both messages are created lazily and kept in static fields, so every instance reuses the
 * same message objects.
 */
using System;
using Net.Tortevik.Destination.Core;
using Net.Tortevik.Destination.License;
using Com.Tortevik.Destination.GoogleDrive;
using Com.Tortevik.Destination.GoogleDrive.Resources;

namespace Com.Tortevik.Destination.GoogleDrive
{
	/// <summary>
	/// Provides destination configuration consistency check.
	/// </summary>
	public class GoogleDriveDestinationConsistency : DestinationConsistencyBase
	{
		public const string ConsistencyCodeUnauthorizied = "auth";
		private static IConsistencyMessage _unauthoriziedMessage;
		private static IConsistencyMessage _invalidLicenseLevelMessage;
		public const string ConsistencyCodeLicenseKey = "license";

		/// <summary>
		/// Initializes a new instance of the <see cref="GoogleDriveDestinationConsistency"/> class.
		/// </summary>
		public GoogleDriveDestinationConsistency(IBackupDestination destination)
            : base(destination)
        {
        }

        protected override void DoCheckConsistency()
        {
            // The configuration info is expected to be a GoogleDriveConfigurationInfo; with any
            // other type the `as` cast yields null and the next line throws.
            var configurationInfo = Destination.Configuration.ConfigurationInfo as GoogleDriveConfigurationInfo;
            AssertConsistency(configurationInfo.IsAuthorized(), UnauthoriziedMessage);
            // Service-mode jobs skip the license check, and any license warning left from an
            // earlier check is removed.
            if (Destination.Configuration.JobDescription.ExecutionMode == ApplicationExecutionMode.Service)
            {
                RemoveMessage(InvalidLicenseLevelMessage);
                return;
            }
            // A license level of 0 adds the warning, while 1 or higher removes it.
            AssertConsistency(Destination.Configuration.JobDescription.LicenseLevel >= 1, InvalidLicenseLevelMessage);
        }

		private static IConsistencyMessage UnauthoriziedMessage
        {
            get
            {
                return _unauthoriziedMessage ?? (_unauthoriziedMessage = new DefaultConsistencyMessage(ConsistencyCodeUnauthorizied,
                                                                              ConsistencyType.Error,
                                                                              LocalStrings.ConsistencyUnauthorized));
            }
        }

		public IConsistencyMessage InvalidLicenseLevelMessage
        {
            get
            {
                // The text is formatted from the upgrade URL of the destination whose check first
                // reads this property, then cached for later reads.
                return _invalidLicenseLevelMessage ?? (_invalidLicenseLevelMessage = new DefaultConsistencyMessage(ConsistencyCodeLicenseKey,
                                                                              ConsistencyType.Warning,
                                                                              String.Format(LocalStrings.LicenseErrorMessage0Upgrade1,
                                                                                            LicenseProvider.GetLicenseName(1),
                                                                                            Destination.Configuration.JobDescription.UpgradeUrl),
                                                                              MessagePresentationStyle.WindowAndToolTip));
            }
        }


        /// <summary>
        /// Because each call either adds or removes the message, repeated checks show only the
        /// current state.
        /// </summary>
        private void AssertConsistency(bool consistency, IConsistencyMessage message)
        {
            if (consistency) RemoveMessage(message);
            else AddMessage(message);
        }

    }
}
