// Stands in for Dart.PowerTCP.Ftp.Security of the commercial Dart PowerTCP FTP library: how the
// control and data connections are secured.
namespace Dart.PowerTCP.Ftp
{
    public enum Security
    {
        /// <summary>Plain FTP.</summary>
        None,
        /// <summary>FTP that switches to TLS with AUTH TLS.</summary>
        Explicit,
        /// <summary>TLS from the first byte.</summary>
        Implicit,
    }
}
