/*
 * Holds the settings for an FTP, TLS FTP or SFTP destination and acts as the factory for its
 * destination, settings control, info object and clones. Every property setter raises
 * PropertyChanged only when the value actually changes. Attributes map the properties to XML
 * attributes and default settings, with the password marked for encryption. GetPortNumber resolves
 * the connection port from the Uri, the Port property and the protocol. RexHost offers a host-name
 * pattern for callers.
 */
using System.Text.RegularExpressions;
using System.Web;

namespace Net.Tortevik.Destination.FTP
{
    using System;
    using System.Windows.Forms;
    using System.Xml.Serialization;
    using Net.Tortevik.Destination.Core;
    using Net.Tortevik.Destination.Settings.Defaults;
    using Net.Tortevik.BackupCore.XSerialization;

    public class FtpDestinationConfiguration : DestinationConfigurationBase
    {
        public const int DefaultPartLength = 8388608;
        public const int Timeout = 30000; // 30 seconds

        private string _uri;
        private int _port;
        private string _path;
        private string _userName;
        private string _password;
        private FtpDataConnection _dataConnection;
        private FtpProtocol _protocol;
        private bool _traceLog;
        private int? _partLength;

        public FtpDestinationConfiguration()
        {
            InitializeInstance(this);
        }

        public FtpDestinationConfiguration(Guid destinationId)
            : base(destinationId)
        {
            InitializeInstance(this);
        }

        /// <summary>
        /// Shared by both constructors so that they differ only in how DestinationId is chosen.
        /// Uri, UserName and Password start empty rather than null, Path starts null, and
        /// PartLength starts at DefaultPartLength. Raising PropertyChanged here reaches nobody,
        /// since no handler can be attached yet.
        /// </summary>
        private static void InitializeInstance(FtpDestinationConfiguration configuration)
        {
            configuration._password = string.Empty;
            configuration._userName = string.Empty;
            configuration._uri = string.Empty;
            configuration.PartLength = DefaultPartLength;
        }

        public override string Name
        {
            get
            {
                return LocalStrings.FtpConfigurationName;
            }
        }

        protected override IConfigurationInfo<IDestinationConfiguration> DoCreateConfigurationInfo()
        {
            return new FtpConfigurationInfo(this);
        }

        /// <summary>
        /// The initializer sets Configuration, and CreateDestination in the base class assigns it
        /// again, so both paths agree.
        /// </summary>
        protected override IBackupDestination DoCreateDestination()
        {
            return new FtpDestination()
            {
                Configuration = this
            };
        }

        protected override Control CreateConfigurationControl()
        {
            return new FtpConfigurationControl();
        }

        /// <summary>
        /// Passes the current DestinationId, so a clone keeps the same Id and counts as the same
        /// destination when a job queries its configurations.
        /// </summary>
        protected override DestinationConfigurationBase CreateClone()
        {
            return new FtpDestinationConfiguration(this.DestinationId);
        }

        /// <summary>
        /// The base call copies KeepInfo and JobDescription first; this override then copies all
        /// nine FTP fields. It expects the target to be an FtpDestinationConfiguration, like the
        /// one CreateClone returns.
        /// </summary>
        public override void CopyTo(IDestinationConfiguration configuration)
        {
            base.CopyTo(configuration);

            FtpDestinationConfiguration ftpConfiguration = configuration as FtpDestinationConfiguration;
            ftpConfiguration.Uri = this.Uri;
            ftpConfiguration.Port = this.Port;
            ftpConfiguration.Path = this.Path;
            ftpConfiguration.UserName = this.UserName;
            ftpConfiguration.Password = this.Password;
            ftpConfiguration.DataConnection = this.DataConnection;
            ftpConfiguration.Protocol = this.Protocol;
            ftpConfiguration.TraceLog = this.TraceLog;
            ftpConfiguration.PartLength = this.PartLength;
        }

        [XmlAttribute("Uri")]
        [DefaultConfiguration("Uri")]
        public string Uri
        {
            get
            {
                return _uri;
            }

            set
            {
                // Change check: assigning an equal string does not raise PropertyChanged. The same
                // pattern holds for every setter below.
                if (this._uri != value)
                {
                    this._uri = value;
                    RaisePropertyChanged("Uri");
                }
            }
        }

        [XmlAttribute("Port")]
        [DefaultConfiguration("Port")]
        public int Port
        {
            get
            {
                return _port;
            }

            set
            {
                if (this._port != value)
                {
                    this._port = value;
                    RaisePropertyChanged("Port");
                }
            }
        }

        [DefaultConfiguration("Path")]
        [XmlAttribute("Path")]
        public string Path
        {
            get
            {
                return _path;
            }

            set
            {
                if (this._path != value)
                {
                    this._path = value;
                    RaisePropertyChanged("Path");
                }
            }
        }

        [XmlAttribute("UserName")]
        [DefaultConfiguration("UserName")]
        public string UserName
        {
            get
            {
                return _userName;
            }

            set
            {
                if (this._userName != value)
                {
                    this._userName = value;
                    RaisePropertyChanged("UserName");
                }
            }
        }

        /// <summary>
        /// Stored as an XML attribute and marked for encryption both by XmlEncryption and by
        /// IsEncrypted on DefaultConfiguration.
        /// </summary>
        [DefaultConfiguration("Password", IsEncrypted = true)]
        [XmlEncryption("Password")]
        [XmlAttribute("Password")]
        public string Password
        {
            get
            {
                return _password;
            }

            set
            {
                if (this._password != value)
                {
                    this._password = value;
                    RaisePropertyChanged("Password");
                }
            }
        }

        [XmlAttribute("DataConnection")]
        public FtpDataConnection DataConnection
        {
            get
            {
                return _dataConnection;
            }

            set
            {
                if (this._dataConnection != value)
                {
                    this._dataConnection = value;
                    RaisePropertyChanged("DataConnection");
                }
            }
        }

        [XmlAttribute("Protocol")]
        public FtpProtocol Protocol
        {
            get
            {
                return _protocol;
            }

            set
            {
                if (this._protocol != value)
                {
                    this._protocol = value;
                    RaisePropertyChanged("Protocol");
                }
            }
        }

        [XmlAttribute("TraceLog")]
        public bool TraceLog
        {
            get
            {
                return _traceLog;
            }

            set
            {
                if (this._traceLog != value)
                {
                    this._traceLog = value;
                    RaisePropertyChanged("TraceLog");
                }
            }
        }

        /// <summary>
        /// Nullable. New instances start at DefaultPartLength, and CopyTo carries a null across
        /// unchanged.
        /// </summary>
        [XmlAttribute("PartLength")]
        public int? PartLength
        {
            get
            {
                return _partLength;
            }

            set
            {
                if (this._partLength != value)
                {
                    this._partLength = value;
                    RaisePropertyChanged("PartLength");
                }
            }
        }

        /// <summary>
        /// Accepts either four dot-separated groups of one to three digits, or a name made of word
        /// characters and hyphens with at least one dot and a last label of two or more word
        /// characters. For example, srv.lan matches, while a single label such as srv does not.
        /// </summary>
        public static readonly Regex RexHost = new Regex("^(?:(\\d{1,3}(\\.\\d{1,3}){3})|((\\w|-)+(\\.(\\w|-)+)*\\.\\w{2,}))$");

        internal int GetPortNumber()
        {
            int port;
            try
            {
                if (System.Uri.IsWellFormedUriString(Uri, UriKind.Absolute))
                {
                    var uri = new System.Uri(Uri);
                    // A scheme with no known default port, such as sftp, gives -1 when no port is written.
                    port = uri.Port <= 0 ? GetDefaultPortNumber(this.Protocol) : uri.Port;
                }
                else
                {
                    port = this.Port;
                }
            }
            catch
            {
                // Any exception while reading the Uri yields the protocol default instead of
                // failing the caller.
                port = GetDefaultPortNumber(this.Protocol);
            }
            return port;
        }

        /// <summary>
        /// Maps a protocol to its standard port: 990 for implicit TLS FTP, 22 for SFTP over SSH,
        /// and 21 for every other protocol, including SslExplicit, which starts on the plain FTP
        /// port.
        /// </summary>
        internal static int GetDefaultPortNumber(FtpProtocol protocol)
        {
            int port;
            switch (protocol)
            {
                case FtpProtocol.SslImplicit:
                    port = 990;
                    break;
                case FtpProtocol.Sftp:
                    port = 22;
                    break;
                default:
                    port = 21;
                    break;
            }
            return port;
        }
    }
}
