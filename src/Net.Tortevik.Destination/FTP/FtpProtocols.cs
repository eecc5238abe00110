/*
 * Builds, once and on first use, a shared list that pairs each FTP protocol value with its
 * localized display name, and looks up a protocol's name in that list.
 */
using System.Collections.Generic;
using System.Linq;

namespace Net.Tortevik.Destination.FTP
{
    public static class FtpProtocols
    {
        private static readonly object SynRoot = new object();
        /// <summary>
        /// Volatile together with the double-checked lock below, so a thread that sees a non-null
        /// list sees it fully built.
        /// </summary>
        private static volatile List<KeyValuePair<FtpProtocol, string>> _protocols;

        public static List<KeyValuePair<FtpProtocol, string>> Protocols
        {
            get
            {
                if (_protocols == null)
                {
                    lock (SynRoot)
                    {
                        if (_protocols == null)
                        {
                            var protocols = new List<KeyValuePair<FtpProtocol, string>>();
                            protocols.Add(new KeyValuePair<FtpProtocol, string>(FtpProtocol.Ftp, LocalStrings.FtpStandartProtocolName));
                            protocols.Add(new KeyValuePair<FtpProtocol, string>(FtpProtocol.SslImplicit, LocalStrings.FtpImplicitProtocolName));
                            protocols.Add(new KeyValuePair<FtpProtocol, string>(FtpProtocol.SslExplicit, LocalStrings.FtpExplicitProtocolName));
                            protocols.Add(new KeyValuePair<FtpProtocol, string>(FtpProtocol.Sftp, LocalStrings.SftpProtocolName));
                            // Published only after all four entries are added, so no reader ever
                            // gets a partly filled list.
                            _protocols = protocols;
                        }
                    }
                }
                return _protocols;
            }
        }

        public static string GetProtocolName(FtpProtocol protocol)
        {
            // First throws InvalidOperationException for a protocol with no entry; the names were
            // read from LocalStrings once, when the list was built, and are not re-read later.
            return Protocols.First(x => x.Key == protocol).Value;
        }
    }
}
