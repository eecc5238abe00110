using System;

namespace XDSerialization
{
    /// <summary>
    /// Marks a constructor parameter that the deserializer fills with the object that owns this one.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public class XDReferenceObjectAttribute : Attribute
    {
    }
}
