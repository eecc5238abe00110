using System;
using Net.Tortevik.Destination.Core;

namespace Net.Tortevik.Destination.Settings.Defaults
{
    /// <summary>
    /// Save property event arguments.
    /// </summary>
    public class SavePropertyEventArgs : EventArgs
    {
        /// <summary>
        /// Passes one property value to save, with its attribute so a handler knows the key, name
        /// and encryption flag.
        /// </summary>
        public SavePropertyEventArgs(
            IDestinationConfiguration configuration, object value, 
            DefaultConfigurationAttribute configurationAttribute)
        {
            Configuration = configuration;
            Value = value;
            ConfigurationAttribute = configurationAttribute;
        }

        /// <summary>
        /// Gets actual property value.
        /// </summary>
        public object Value { get; private set; }

        /// <summary>
        /// Gets attributed object marked with custom attribute.
        /// </summary>
        public DefaultConfigurationAttribute ConfigurationAttribute { get; private set; }

        /// <summary>
        /// Gets the instance of configuration object.
        /// </summary>
        public IDestinationConfiguration Configuration { get; private set; }
    }
}
