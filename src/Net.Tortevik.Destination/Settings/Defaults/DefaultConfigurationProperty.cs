using System;
using System.Collections.Generic;
using System.Reflection;

namespace Net.Tortevik.Destination.Settings.Defaults
{
    /// <summary>
    /// The <see cref="DefaultConfigurationProperty"/> defines properties of a destination configuration object.
    /// </summary>
    internal class DefaultConfigurationProperty
    {
        /// <summary>
        /// Gets property info.
        /// </summary>
        public PropertyInfo Property { get; private set; }

        /// <summary>
        /// Gets attributed object marked with custom attribute.
        /// </summary>
        public DefaultConfigurationAttribute ConfigurationAttribute { get; private set; }

        /// <summary>
        /// Gets properties marked with DefaultConfigurationAttribute of object.
        /// </summary>
        public static IEnumerable<DefaultConfigurationProperty> GetProperties(object value)
        {
            // Yields public properties that carry DefaultConfigurationAttribute, lazily, so
            // reflection runs as the caller enumerates.
            Type type = value.GetType();
            PropertyInfo[] properties = type.GetProperties();

            foreach (PropertyInfo property in properties)
            {
                // Inherited attributes count too; only the first found is used.
                object[] attributes = property.GetCustomAttributes(typeof (DefaultConfigurationAttribute), true);
                if (attributes.Length > 0)
                {
                    var attribute = attributes[0] as DefaultConfigurationAttribute;
                    if (attribute != null)
                    {
                        yield return new DefaultConfigurationProperty
                        {
                            Property = property,
                            ConfigurationAttribute = attribute,
                        };
                    }
                }
            }
        }
    }
}
