// Stands in for Dart.PowerTCP.Ftp.ProtocolException of the commercial Dart PowerTCP FTP library:
// a failing server reply, whose message carries "Response: <code> <text>".
using System;

namespace Dart.PowerTCP.Ftp
{
    public class ProtocolException : Exception
    {
        public ProtocolException(string code, string reply)
            : this(code, reply, null)
        {
        }

        public ProtocolException(string code, string reply, Exception innerException)
            : base(string.Format("The server refused the command. Response: {0} {1}", code, reply), innerException)
        {
        }
    }
}
