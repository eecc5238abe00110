/*
 * Exception type that ResponseChecker builds for SkyDrive error responses. It offers the standard
 * Exception constructors, including the protected serialization constructor used when instances
 * are deserialized.
 */
using System;
using System.Runtime.Serialization;

namespace Net.Tortevik.Destination.SkyDrive.Business
{
    public class SkyDriveException : Exception
    {
        public SkyDriveException()
        {
        }

        public SkyDriveException(string message)
            : base(message)
        {
        }

        public SkyDriveException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected SkyDriveException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
