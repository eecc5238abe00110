using System;

namespace Net.Tortevik.Destination.Settings.Defaults
{
    /// <summary>
    /// Marks configuration property.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class DefaultConfigurationAttribute : Attribute
    {
        /// <summary>
        /// Name is fixed at construction; Key, IsEncrypted and DefaultValue are optional named
        /// settings.
        /// </summary>
        public DefaultConfigurationAttribute(string name)
        {
            Name = name;
        }

        /// <summary>
        /// Gets or sets alias name of a property.
        /// </summary>
        public string Key { get; set; }

        /// <summary>
        /// Gets property name.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Gets or sets property encryption flag.
        /// </summary>
        public bool IsEncrypted { get; set; }

        /// <summary>
        /// Gets or sets default value of a property.
        /// </summary>
        public string DefaultValue { get; set; }
    }
}
