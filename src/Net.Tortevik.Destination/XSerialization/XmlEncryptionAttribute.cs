using System;

namespace Net.Tortevik.BackupCore.XSerialization
{
    /// <summary>
    /// Marks a property whose value is kept encrypted when serialized, under the given name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class XmlEncryptionAttribute : Attribute
    {
        public XmlEncryptionAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }
}
