/*
 * Checks an FTP destination's settings and keeps the inherited message list in step with them.
 * Each run tests five conditions: the host, the user name and one licence gate for each secure
 * protocol. Each result goes to AssertConsistency, which removes the matching message when the
 * condition holds and adds it when it fails. The messages are built once by static lazy properties
 * and shared by every instance, so repeated runs pass the same objects to the base's duplicate
 * check. During an asynchronous check the base sends these adds and removes through the worker's
 * progress reports instead of applying them at once.
 */
using Net.Tortevik.Destination.Core;

namespace Net.Tortevik.Destination.FTP
{
    internal class MessageCodes
    {
        internal const int TestError = 3000;
        internal const int InitializationError = 3001;
        internal const int FinalizationError = 3002;
        internal const int FolderExistsError = 3003;
        internal const int FileExistsError = 3004;
        internal const int CreateFolderError = 3005;
        internal const int UploadFileError = 3006;
        internal const int DeleteFileError = 3007;
        internal const int SearchFilesError = 3008;
        internal const int VerifyFilesError = 3009;
        internal const int PrepareDestinationError = 3010;
    }

    /// <summary>
    /// Implements a FTP destination consistency.
    /// </summary>
    internal class FtpDestinationConsistency : DestinationConsistencyBase
    {
        #region Constructor

        public FtpDestinationConsistency(IBackupDestination destination) : base(destination)
        {
        }

        #endregion

        #region Public Constants

        /// <summary>
        /// These string keys identify the consistency messages. Removal matches on the code alone,
        /// so when the host check passes, any message carrying "uri" is dropped, not just the
        /// cached instance.
        /// </summary>
        public const string ConsistencyCodeEmptyUri = "uri";
        public const string ConsistencyCodeEmptyUserName = "user";
        public const string ConsistencyCodeExplicitProtocol = "explicit";
        public const string ConsistencyCodeImplicitProtocol = "implicit";
        public const string ConsistencyCodeSftpProtocol = "sftp";

        #endregion

        #region Private Fields

        /// <summary>
        /// These fields are shared by all instances and filled on the first read of the matching
        /// property below. A null field means that message has not been built yet.
        /// </summary>
        private static IConsistencyMessage _emptyUriMessage;
        private static IConsistencyMessage _emptyUserNameMessage;
        private static IConsistencyMessage _ftpExplicitLicenseMessage;
        private static IConsistencyMessage _ftpImplicitLicenseMessage;
        private static IConsistencyMessage _sftpLicenseMessage;

        #endregion


        /// <summary>
        /// Performs the actual check of consistency.
        /// </summary>
        protected override void DoCheckConsistency()
        {
            // For any other configuration type no assertion runs at all, so the messages already
            // in the list stay as they are.
            FtpDestinationConfiguration configuration = Destination.Configuration as FtpDestinationConfiguration;
            if (configuration != null)
            {
                // check server name and folder name
                AssertConsistency(!string.IsNullOrEmpty(configuration.Uri), EmptyUriMessage);
                // check user name and password
                AssertConsistency(!string.IsNullOrEmpty(configuration.UserName), EmptyUserName);
                // check license level to protocol
                int licenseLevel = Destination.Configuration.JobDescription.LicenseLevel;
                // In a trial run all three licence gates pass, whatever the licence level or
                // chosen protocol.
                bool isTrial = Destination.Configuration.JobDescription.ExecutionMode ==
                               ApplicationExecutionMode.Trial;
                // This gate passes when the level is at least 3, the protocol is not SslExplicit,
                // or the run is a trial. For example, level 2 with SslExplicit outside a trial
                // fails and posts the message, while level 2 with any other protocol passes and
                // clears it.
                AssertConsistency(
                    (licenseLevel >= 3 || configuration.Protocol != FtpProtocol.SslExplicit) || isTrial,
                    FtpExplicitLicenseMessage);
                AssertConsistency(
                    (licenseLevel >= 3 || configuration.Protocol != FtpProtocol.SslImplicit) || isTrial,
                    FtpImplicitLicenseMessage);
                // This applies the same rule as the two gates above, this time to Sftp.
                AssertConsistency(
                    (licenseLevel >= 3 || configuration.Protocol != FtpProtocol.Sftp) || isTrial,
                    SftpLicenseLessage);
            }
        }

        /// <summary>
        /// Every condition both clears and raises its message, so a run removes the messages for
        /// settings corrected since the previous run. The base decides whether the change is
        /// applied now or reported through a running worker.
        /// </summary>
        private void AssertConsistency(bool assertion, IConsistencyMessage message)
        {
            if (assertion)
            {
                // remove message
                RemoveMessage(message);
            }
            else
            {
                // post message
                AddMessage(message);
            }
        }

        #region Properties

        /// <summary>
        /// Gets the empty uri consistency message.
        /// </summary>
        public static IConsistencyMessage EmptyUriMessage
        {
            get
            {
                return _emptyUriMessage ??
                       (_emptyUriMessage = new DefaultConsistencyMessage(
                                               ConsistencyCodeEmptyUri,
                                               ConsistencyType.Error,
                                               LocalStrings.ConsistencyHostNotSpecified,
                                               0));
            }
        }

        /// <summary>
        /// Gets the empty user name message.
        /// </summary>
        public static IConsistencyMessage EmptyUserName
        {
            get
            {
                // This message is only a warning, yet DestinationTestBase still fails a test while
                // it is present, because it throws on the first message of any type.
                return _emptyUserNameMessage ??
                       (_emptyUserNameMessage = new DefaultConsistencyMessage(
                                                    ConsistencyCodeEmptyUserName,
                                                    ConsistencyType.Warning,
                                                    LocalStrings.ConsistencyUserNameNotSpecified,
                                                    1));
            }
        }

        /// <summary>
        /// Gets the ftp explicit license message.
        /// </summary>
        public static IConsistencyMessage FtpExplicitLicenseMessage
        {
            get
            {
                // The three licence messages share one format string and differ only in the
                // protocol name placed into it. The text is fixed at first access and is not
                // rebuilt afterwards.
                return _ftpExplicitLicenseMessage ??
                       (_ftpExplicitLicenseMessage = new DefaultConsistencyMessage(
                                                         ConsistencyCodeExplicitProtocol,
                                                         ConsistencyType.Error,
                                                         string.Format(
                                                             LocalStrings.FtpProtocolLicenseLevelErrorMessage,
                                                             FtpProtocols.GetProtocolName(
                                                                 FtpProtocol.SslExplicit)),
                                                         2));
            }
        }

        /// <summary>
        /// Gets the FTP implicit license message.
        /// </summary>
        public static IConsistencyMessage FtpImplicitLicenseMessage
        {
            get
            {
                return _ftpImplicitLicenseMessage ??
                       (_ftpImplicitLicenseMessage = new DefaultConsistencyMessage(
                                                         ConsistencyCodeImplicitProtocol,
                                                         ConsistencyType.Error,
                                                         string.Format(
                                                             LocalStrings.FtpProtocolLicenseLevelErrorMessage,
                                                             FtpProtocols.GetProtocolName(
                                                                 FtpProtocol.SslImplicit)),
                                                         2));
            }
        }

        /// <summary>
        /// Gets the SFTP license message.
        /// </summary>
        public static IConsistencyMessage SftpLicenseLessage
        {
            get
            {
                return _sftpLicenseMessage ??
                       (_sftpLicenseMessage = new DefaultConsistencyMessage(
                                                  ConsistencyCodeSftpProtocol,
                                                  ConsistencyType.Error,
                                                  string.Format(
                                                      LocalStrings.FtpProtocolLicenseLevelErrorMessage,
                                                      FtpProtocols.GetProtocolName(FtpProtocol.Sftp)),
                                                  2));
            }
        }

        #endregion
    }
}
