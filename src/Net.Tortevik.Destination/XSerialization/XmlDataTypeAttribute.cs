using System;

namespace Net.Tortevik.BackupCore.XSerialization
{
    /// <summary>
    /// Names the concrete type that an interface-typed property is serialized as.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class XmlDataTypeAttribute : Attribute
    {
        public XmlDataTypeAttribute(Type dataType)
        {
            DataType = dataType;
        }

        public Type DataType { get; private set; }
    }
}
