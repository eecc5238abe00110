/*
 * Holds the settings for an Azure Storage backup destination: account name, access key, container
 * name, path and whether to use HTTPS. The values are read from and written to XML attributes.
 * Each setter stores a new value and calls RaisePropertyChanged only when the value actually
 * differs. The overridden factory methods create the info object, the destination, the editing
 * control and a clone. CopyTo moves every value onto another instance of the same type.
 */
using System;
using Net.Tortevik.BackupCore.XSerialization;
using Net.Tortevik.Destination.Core;
using System.Windows.Forms;
using Net.Tortevik.Destination.AzureStorage.Resources;
using System.Xml.Serialization;
using Net.Tortevik.Destination.Settings.Defaults;

namespace Net.Tortevik.Destination.AzureStorage
{
    /// <summary>
    /// Implements Azure Storage backup destination configuration
    /// </summary>
    public class AzureStorageConfiguration: DestinationConfigurationBase
    {
        #region Public Properties

        /// <summary>
        /// Starts as an empty string rather than null. Only an actual change raises the
        /// notification.
        /// </summary>
        private string _accountName = string.Empty;
        [XmlAttribute("AccountName")]
        [DefaultConfiguration("AccountName")]
        public string AccountName
        {
            get { return _accountName; }
            set
            {
                if (_accountName != value)
                {
                    _accountName = value;
                    RaisePropertyChanged("AccountName");
                }
            }
        }

        /// <summary>
        /// The attributes mark this value with XmlEncryption, and its default entry is flagged
        /// IsEncrypted. It starts empty, like the account name.
        /// </summary>
        private string _accessKey = string.Empty;
        [XmlAttribute("AccessKey")]
        [XmlEncryption("AccessKey")]
        [DefaultConfiguration("AccessKey", IsEncrypted = true)]
        public string AccessKey
        {
            get { return _accessKey; }
            set 
            {
                if(_accessKey != value)
                {
                    _accessKey = value;
                    RaisePropertyChanged("AccessKey");
                }
            }
        }

        /// <summary>
        /// Unlike the account name and key, this starts as null until it is assigned.
        /// </summary>
        private string _containerName;
        [XmlAttribute("ContainerName")]
        [DefaultConfiguration("ContainerName")]
        public string ContainerName
        {
            get { return _containerName; }
            set
            {
                if (_containerName != value)
                {
                    _containerName = value;
                    RaisePropertyChanged("ContainerName");
                }
            }
        }
        
        private string _path;
        [XmlAttribute("Path")]
        [DefaultConfiguration("Path")]
        public string Path
        {
            get { return _path; }
            set
            {
                if (_path != value)
                {
                    // Null is stored as an empty string, but the comparison runs before that step.
                    // For example, assigning null when _path is already "" still stores "" and
                    // raises Path.
                    _path = value ?? string.Empty;
                    RaisePropertyChanged("Path");
                }
            }
        }


        /// <summary>
        /// Defaults to true. It is the only stored setting without a DefaultConfiguration
        /// attribute.
        /// </summary>
        private bool _useHttps = true;
        [XmlAttribute("UseHttps")]
        public bool UseHttps
        {
            get { return _useHttps; }
            set
            {
                if(_useHttps != value)
                {
                    _useHttps = value;
                    RaisePropertyChanged("UseHttps");
                }
            }
        }
        
        /// <summary>
        /// Implements destination name
        /// </summary>
        public override string Name
        {
            // Read from localized resources, with no setter and no XML attribute, so it is never
            // serialized.
            get { return LocalStrings.AzureStorageConfigurationName; }
        }
        #endregion

        #region Constructors

        public AzureStorageConfiguration()
        {
        }

        public AzureStorageConfiguration(Guid destinationId)
        {
            this.DestinationId = destinationId;
        }

        #endregion

        #region Overridden Methods

        protected override IConfigurationInfo<IDestinationConfiguration> DoCreateConfigurationInfo()
        {
            return new AzureStorageConfigurationInfo(this);
        }

        /// <summary>
        /// The destination receives this same configuration object, not a copy, so later edits here
        /// are visible to it.
        /// </summary>
        protected override IBackupDestination DoCreateDestination()
        {
            return new AzureStorageDestination { Configuration = this };
        }

        protected override Control CreateConfigurationControl()
        {
            return new AzureStorageConfigurationControl();
        }

        protected override DestinationConfigurationBase CreateClone()
        {
            // Only DestinationId is passed here; the other settings are not assigned by this
            // method.
            return new AzureStorageConfiguration(DestinationId);
        }

        public override void CopyTo(IDestinationConfiguration configuration)
        {
            // The base values are copied first. The target must be an AzureStorageConfiguration,
            // otherwise `as` yields null and the next line throws NullReferenceException. Each
            // assignment goes through the target's setters, so only changed values raise
            // notifications.
            base.CopyTo(configuration);

            (configuration as AzureStorageConfiguration).AccountName = this.AccountName;
            (configuration as AzureStorageConfiguration).AccessKey = this.AccessKey;
            (configuration as AzureStorageConfiguration).ContainerName = this.ContainerName;
            (configuration as AzureStorageConfiguration).Path = this.Path;
            (configuration as AzureStorageConfiguration).UseHttps = this.UseHttps;
        }

        #endregion
    }
}
