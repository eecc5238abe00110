using System;
using System.ComponentModel;
using System.IO;

namespace Net.Tortevik.Destination.Core
{
    /// <summary>
    /// Base of the configuration infos: holds the configuration, IsSet and MaxFileSize, and keeps
    /// the external common data of the configuration in files named after their keys, in a folder
    /// named after the DestinationId under the job's ExternalCommonPath.
    /// </summary>
    public abstract class ConfigurationInfoBase<T> : IConfigurationInfo<T>
        where T : class, IDestinationConfiguration
    {
        private T _configuration;
        private bool _isSet;

        /// <summary>
        /// The setter runs SetConfiguration from this base constructor, before the derived
        /// constructor body has run.
        /// </summary>
        protected ConfigurationInfoBase(T configuration)
        {
            Configuration = configuration;
        }

        /// <summary>
        /// Setting the same reference does nothing. The old configuration is dropped before the new
        /// one is set. Null is allowed and skips the matching hook.
        /// </summary>
        public T Configuration
        {
            get { return _configuration; }
            protected set
            {
                if (_configuration == value) return;
                if (_configuration != null) DropConfiguration(_configuration);
                _configuration = value;
                if (_configuration != null) SetConfiguration(_configuration);
                RaisePropertyChanged("Configuration");
            }
        }

        protected abstract void SetConfiguration(IDestinationConfiguration configuration);

        protected abstract void DropConfiguration(IDestinationConfiguration configuration);

        public bool IsSet
        {
            get { return _isSet; }
            protected set
            {
                if (_isSet == value) return;
                _isSet = value;
                RaisePropertyChanged("IsSet");
            }
        }

        /// <summary>
        /// The base keeps no value: reads return null unless a subclass overrides both hooks. The
        /// setter raises PropertyChanged even when the value is unchanged.
        /// </summary>
        public long? MaxFileSize
        {
            get { return DoGetMaxFileSize(); }
            protected set
            {
                DoSetMaxFileSize(value);
                RaisePropertyChanged("MaxFileSize");
            }
        }

        protected virtual long? DoGetMaxFileSize()
        {
            return null;
        }

        protected virtual void DoSetMaxFileSize(long? value)
        {
        }

        #region External common data

        /// <summary>
        /// Needs a non-null Configuration. Example: path "C:\Common" and key "state" give
        /// "C:\Common\&lt;DestinationId&gt;\state".
        /// </summary>
        private string GetExternalDataFile(string key)
        {
            var jobDescription = Configuration.JobDescription;
            if (jobDescription == null || string.IsNullOrEmpty(jobDescription.ExternalCommonPath))
                throw new InvalidOperationException("The configuration has no job description with an external common path.");
            return Path.Combine(Path.Combine(jobDescription.ExternalCommonPath, Configuration.DestinationId.ToString()), key);
        }

        public void SaveExternalCommonData(string key, string value)
        {
            var file = GetExternalDataFile(key);
            // The folder per DestinationId may not exist before the first save.
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            // Null is stored as an empty file, so a later load returns an empty string, not null.
            File.WriteAllText(file, value ?? string.Empty);
        }

        public string LoadExternalCommonData(string key)
        {
            // Throws if the key was never saved; the overload with a default avoids that.
            return File.ReadAllText(GetExternalDataFile(key));
        }

        public string LoadExternalCommonData(string key, string defValue)
        {
            return ExistsExternalCommonData(key) ? LoadExternalCommonData(key) : defValue;
        }

        public bool ExistsExternalCommonData(string key)
        {
            return File.Exists(GetExternalDataFile(key));
        }

        public void DeleteExternalCommonData(string key)
        {
            // A missing file is not an error here, but a missing folder is.
            File.Delete(GetExternalDataFile(key));
        }

        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            // The copy keeps a handler removed on another thread from being invoked as null.
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
