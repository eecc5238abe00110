/*
 * Tracks whether an FTP destination configuration counts as set, which holds exactly when its Uri
 * is non-empty. When a configuration is attached, it subscribes to property changes and evaluates
 * once. After that, only Uri changes re-evaluate IsSet, and detaching unsubscribes.
 */
using System.ComponentModel;
using Net.Tortevik.Destination.Core;

namespace Net.Tortevik.Destination.FTP
{
    public class FtpConfigurationInfo : ConfigurationInfoBase<FtpDestinationConfiguration>
    {
        #region Constructors

        public FtpConfigurationInfo(FtpDestinationConfiguration configuration)
            : base(configuration)
        {
        }

        #endregion
        #region Overrides of ConfigurationInfoBase

        protected override void SetConfiguration(IDestinationConfiguration configuration)
        {
            configuration.PropertyChanged += OnConfigurationPropertyChanged;
            IsSet = EvaluateIsSet(Configuration);
        }

        protected override void DropConfiguration(IDestinationConfiguration configuration)
        {
            configuration.PropertyChanged -= OnConfigurationPropertyChanged;
        }

        #endregion
        #region Configuration events handling

        private void OnConfigurationPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Example: Uri going from empty to a host address sets IsSet to true; changes to other
            // properties are ignored.
            if (e.PropertyName != "Uri") return;
            IsSet = EvaluateIsSet(Configuration);
        }

        #endregion
        #region Utililties

        private static bool EvaluateIsSet(FtpDestinationConfiguration configuration)
        {
            return !string.IsNullOrEmpty(configuration.Uri);
        }

        #endregion
    }
}
