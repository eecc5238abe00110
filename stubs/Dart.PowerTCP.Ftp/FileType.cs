// Stands in for Dart.PowerTCP.Ftp.FileType of the commercial Dart PowerTCP FTP library: the
// transfer type of Put.
namespace Dart.PowerTCP.Ftp
{
    public enum FileType
    {
        Binary,
    }
}
