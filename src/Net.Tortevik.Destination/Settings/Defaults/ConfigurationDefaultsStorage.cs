using System;
using System.Collections.Generic;
using System.Reflection;
using Net.Tortevik.Destination.Core;

namespace Net.Tortevik.Destination.Settings.Defaults
{
    /// <summary>
    /// Defines interface for save and restore destination configuration properties.
    /// </summary>
    public class ConfigurationDefaultsStorage
    {
        #region Save

        /// <summary>
        /// Walks the configuration and raises SaveProperty for each marked value; without a handler
        /// nothing is stored.
        /// </summary>
        public void SaveConfiguration(IDestinationConfiguration configuration)
        {
            if (configuration == null)
            {
                throw new ArgumentNullException("configuration");
            }

            SaveProperties(configuration, configuration);
        }

        /// <summary>
        /// Save destination configuration properties.
        /// </summary>
        /// <param name="configuration">Destination configuration object.</param>
        /// <param name="value">Parent object for setting properties to save.</param>
        private void SaveProperties(IDestinationConfiguration configuration, object value)
        {
            if (value == null)
            {
                return;
            }

            // Strings, enums and primitives are stored; marked class or interface properties are
            // walked recursively, and all other types are skipped.
            IEnumerable<DefaultConfigurationProperty> properties = DefaultConfigurationProperty.GetProperties(value);
            foreach (var configurationProperty in properties)
            {
                PropertyInfo pi = configurationProperty.Property;
                if (IsStoredType(pi.PropertyType))
                {
                    object propertyValue = pi.GetValue(value, null);
                    RaiseSaveProperty(new SavePropertyEventArgs(configuration, propertyValue, configurationProperty.ConfigurationAttribute));
                }
                else if (pi.PropertyType.IsClass || pi.PropertyType.IsInterface)
                {
                    object propertyValue = pi.GetValue(value, null);
                    // A null nested object ends that branch quietly; an object graph that refers
                    // back to itself never terminates.
                    SaveProperties(configuration, propertyValue);
                }
            }
        }

        /// <summary>
        /// Occurs while saving default destination properties values.
        /// </summary>
        public event EventHandler<SavePropertyEventArgs> SaveProperty;

        /// <summary>
        /// Raises default destination properties values.
        /// </summary>
        protected void RaiseSaveProperty(SavePropertyEventArgs e)
        {
            var propertyEvent = SaveProperty;
            if (propertyEvent != null)
            {
                propertyEvent(this, e);
            }
        }

        /// <summary>
        /// Check stored type.
        /// </summary>
        private static bool IsStoredType(Type type)
        {
            // Nullable and decimal types are neither primitive nor class, so they are neither
            // stored nor walked.
            return type == typeof(string) || type.IsEnum || type.IsPrimitive;
        }

        #endregion

        #region Restore

        /// <summary>
        /// Fills marked properties from RestoreProperty handlers, mirroring the save walk.
        /// </summary>
        public void RestoreConfiguration(IDestinationConfiguration configuration)
        {
            if (configuration == null)
            {
                throw new ArgumentNullException("configuration");
            }

            RestoreProperties(configuration, configuration);
        }

        private void RestoreProperties(IDestinationConfiguration configuration, object value)
        {
            if (value == null)
            {
                return;
            }

            IEnumerable<DefaultConfigurationProperty> properties = DefaultConfigurationProperty.GetProperties(value);
            foreach (var configurationProperty in properties)
            {
                PropertyInfo pi = configurationProperty.Property;

                // The setter runs even when no handler is attached, so the property gets whatever
                // e.Value holds then; a handler that throws leaves the property as it is.
                if (IsStoredType(pi.PropertyType))
                {
                    // Arguments.
                    var e = new RestorePropertyEventArgs(configuration, pi.PropertyType, configurationProperty.ConfigurationAttribute);

                    // Getting saved value.
                    if (RaiseRestoreProperty(e))
                    {
                        // Set property value.
                        pi.SetValue(value, e.Value, null);
                    }
                }
                else if (pi.PropertyType.IsClass || pi.PropertyType.IsInterface)
                {
                    object propertyValue = pi.GetValue(value, null);
                    // Restoring nested values needs the nested object already created; a null one
                    // is skipped.
                    RestoreProperties(configuration, propertyValue);
                }
            }
        }

        /// <summary>
        /// Occurs while restoring default destination properties values.
        /// </summary>
        public event EventHandler<RestorePropertyEventArgs> RestoreProperty;

        /// <summary>
        /// Raises default destination properties values.
        /// </summary>
        protected bool RaiseRestoreProperty(RestorePropertyEventArgs e)
        {
            var restoreProperyEvent = RestoreProperty;
            if (restoreProperyEvent != null)
            {
                // A throwing handler is swallowed so one bad stored value does not stop the
                // remaining properties.
                try
                {
                    restoreProperyEvent(this, e);
                }
                catch (Exception)
                {
                    // The value is invalid, continue.
                    return false;
                }
            }
            return true;
        }

        #endregion
    }
}
