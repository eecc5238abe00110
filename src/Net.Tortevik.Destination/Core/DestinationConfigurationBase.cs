/*
 * Base class for a backup destination's settings; subclasses supply factories for the destination,
 * its settings control, its info object and its clone. Setting JobDescription subscribes the
 * instance to that job's QueryConfiguration event, so when the job raises it each attached
 * configuration adds itself to the shared list, at most once per DestinationId. Changes are
 * announced through INotifyPropertyChanged. Clone builds an empty copy through CreateClone before
 * CopyTo fills in the values.
 */
using System.Collections.Generic;
using System.Linq;
using Net.Tortevik.BackupCore.XSerialization;
using Net.Tortevik.Destination.Settings.Defaults;
namespace Net.Tortevik.Destination.Core
{
    using System;
    using System.ComponentModel;
    using System.Windows.Forms;
    using System.Xml.Serialization;

    public abstract class DestinationConfigurationBase : IDestinationConfiguration, ICloneable, INotifyPropertyChanged
    {
        private IJobDescription _jobDescription;
        private IConfigurationInfo<IDestinationConfiguration> _configurationInfo;

        /// <summary>
        /// Adds this instance unless an entry with the same DestinationId is already listed. A
        /// clone that keeps both the Id and the job is subscribed as well, and then only the
        /// handler subscribed first adds its instance.
        /// </summary>
        private void OnQueryConfiguration(object sender, QueryConfigurationEventArgs e)
        {
            List<IDestinationConfiguration> configurations = e.Configurations;
            if (!configurations.Any(x => x.DestinationId == this.DestinationId))
            {
                e.Configurations.Add(this);
            }
        }

        protected DestinationConfigurationBase()
        {
            this.DestinationId = Guid.NewGuid();
        }

        protected DestinationConfigurationBase(Guid destinationId)
        {
            this.DestinationId = destinationId;
        }

        public abstract string Name { get; }

        public IConfigurationInfo<IDestinationConfiguration> ConfigurationInfo
        {
            get
            {
                return _configurationInfo ?? (_configurationInfo = DoCreateConfigurationInfo());
            }
        }

        protected abstract IConfigurationInfo<IDestinationConfiguration> DoCreateConfigurationInfo();
        public IJobDescription JobDescription
        {
            get
            {
                return _jobDescription;
            }
            set
            {
                // Moves the QueryConfiguration subscription from the old job to the new one so the
                // handler follows the current job. Jobs that are not JobDescriptionBase are stored
                // but not subscribed to. Assigning the same job again does nothing, so the handler
                // is never added twice.
                if (_jobDescription != value)
                {
                    if (_jobDescription != null)
                    {
                        var related = _jobDescription as JobDescriptionBase;
                        if (related != null)
                        {
                            related.QueryConfiguration -= this.OnQueryConfiguration;
                        }
                    }

                    _jobDescription = value;

                    if (_jobDescription != null)
                    {
                        var related = _jobDescription as JobDescriptionBase;
                        if (related != null)
                        {
                            related.QueryConfiguration += this.OnQueryConfiguration;
                        }
                    }
                }
            }
        }

        public IBackupDestination CreateDestination()
        {
            IBackupDestination destination = DoCreateDestination();
            destination.Configuration = this;
            return destination;
        }

        protected abstract IBackupDestination DoCreateDestination();

        public Control GetConfigurationControl()
        {
            return CreateConfigurationControl();
        }

        protected abstract Control CreateConfigurationControl();

        [XmlAttribute("Id")]
        public Guid DestinationId
        {
            get;
            set;
        }

        [DefaultConfiguration("KeepInfo", Key = "Destinations")]
        [XmlElement("KeepInfo")]
        [XmlDataType(typeof(DefaultBackupKeepInfo))]
        public IBackupKeepInfo KeepInfo
        {
            get
            {
                return this.keepInfo;
            }
            set
            {
                // Null is allowed; any implementation other than DefaultBackupKeepInfo is
                // rejected, matching the XmlDataType used for serialization. PropertyChanged is
                // raised on every accepted assignment, even when the value is the same.
                if ((value != null) && !(value is DefaultBackupKeepInfo))
                {
                    throw new ArgumentException("KeepInfo should be DefaultBackupKeepInfo class", "KeepInfo");
                }

                this.keepInfo = value;
                RaisePropertyChanged("KeepInfo");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(PropertyChangedEventArgs e)
        {
            // Copying the delegate to a local means a handler removed on another thread between
            // the null check and the call cannot cause a NullReferenceException.
            var ev = PropertyChanged;
            if (ev != null)
            {
                ev(this, e);
            }
        }

        protected void RaisePropertyChanged(string propertyName)
        {
            RaisePropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        private IBackupKeepInfo keepInfo;

        public object Clone()
        {
            // CopyTo does not copy DestinationId, so CreateClone decides whether the clone keeps
            // the same Id.
            DestinationConfigurationBase clone = CreateClone();
            CopyTo(clone);
            return clone;
        }

        protected abstract DestinationConfigurationBase CreateClone();

        public virtual void CopyTo(IDestinationConfiguration configuration)
        {
            if (configuration == null)
            {
                throw new ArgumentNullException("configuration");
            }

            // KeepInfo is cloned so the copy can be edited on its own, while the job is shared by
            // reference; assigning it through the setter also subscribes the copy to that job's
            // event.
            configuration.KeepInfo = this.KeepInfo != null ? (IBackupKeepInfo)this.KeepInfo.Clone() : null;
            configuration.JobDescription = this.JobDescription;
        }
    }
}
