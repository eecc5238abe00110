/*
 * Opens and closes the connection for an FTP-family destination. It uses the Dart PowerTCP Ftp
 * client for plain and TLS FTP and the SSH.NET SftpClient for SFTP. Each client is created lazily
 * under one lock and configured from the destination's FtpDestinationConfiguration. Close sets the
 * client back to null, so the next open builds a fresh one. Opening failures are wrapped in
 * DestinationException with InitializationError. With TraceLog on, FTP control traffic goes to the
 * destination logger with passwords masked.
 */
namespace Net.Tortevik.Destination.FTP
{
    using System;
    using System.Threading;
    using Dart.PowerTCP.Ftp;
    using Net.Tortevik.Destination.Core;
    using Renci.SshNet;
    using System.Web;
    using System.Text.RegularExpressions;

    public class FtpDestinationConnection : DestinationConnectionBase
    {
        private readonly object _syncRoot;
        private volatile Dart.PowerTCP.Ftp.Ftp ftpClient;
        private volatile SftpClient sftpClient;

        public FtpDestinationConnection(IBackupDestination destination)
            : base(destination)
        {
            _syncRoot = new object();
        }

        protected override void OpenConnection()
        {
            FtpDestinationConfiguration configuration = this.Destination.Configuration as FtpDestinationConfiguration;

            // Only the client for the configured protocol is created; the other stays null.
            if (configuration.Protocol == FtpProtocol.Sftp)
            {
                var client = this.SftpClient;
                this.InitializeSftp(client, configuration);
            }
            else
            {
                var client = this.FtpClient;
                // Another attempt opens the same client: its handler is not added twice.
                client.Trace -= OnTraceLog;
                if (configuration.TraceLog)
                {
                    client.Trace += OnTraceLog;
                }
                else
                {
                    client.Trace -= OnTraceLog;
                }
                this.InitializeFtp(client, configuration);
            }
        }

        private void InitializeFtp(Dart.PowerTCP.Ftp.Ftp ftp, FtpDestinationConfiguration configuration)
        {
            try
            {
                // The Uri is URL-decoded before parsing, and new Uri escapes characters such as
                // spaces again, which is why the path is decoded once more below.
                Uri uri = new Uri(HttpUtility.UrlDecode(configuration.Uri));
                ftp.Server = uri.Host;
                // Uri.Port already holds the scheme default when none is written, such as 21 for
                // ftp; GetPortNumber is not used on this path.
                ftp.ServerPort = uri.Port;

                switch (configuration.Protocol)
                {
                    case FtpProtocol.SslImplicit:
                        ftp.Security = Dart.PowerTCP.Ftp.Security.Implicit;
                        break;

                    case FtpProtocol.SslExplicit:
                        ftp.Security = Dart.PowerTCP.Ftp.Security.Explicit;
                        break;

                    default:
                        ftp.Security = Dart.PowerTCP.Ftp.Security.None;
                        break;
                }

                ftp.Timeout = FtpDestinationConfiguration.Timeout;
                // Only FtpDataConnection.Active selects active mode; any other value means
                // passive.
                ftp.Passive = configuration.DataConnection != FtpDataConnection.Active;

                // Without a user name the client sends no credentials, and the password is
                // ignored.
                if (!string.IsNullOrEmpty(configuration.UserName))
                {
                    ftp.UseAuthentication = true;
                    ftp.Username = configuration.UserName;
                    ftp.Password = configuration.Password;
                }
                else
                {
                    ftp.UseAuthentication = false;
                }

                string path = uri.AbsolutePath.Trim('\\', '/');
                if (!string.IsNullOrEmpty(path))
                {
                    // Carriage returns and line feeds are removed so the path cannot split the
                    // command into extra lines on the control connection.
                    string decodedPath = HttpUtility.UrlDecode(path).Replace("\r", string.Empty).Replace("\n", string.Empty);
                    ftp.SendCommand(string.Format("CWD /{0}", decodedPath));
                }
            }
            catch (Dart.PowerTCP.Ftp.ProtocolException pe)
            {
                // The last flag is false only when the reply text contains 550, the FTP code for
                // an unavailable file or directory, such as a CWD to a missing folder; every other
                // protocol failure passes true.
                throw new DestinationException(MessageCodes.InitializationError, LocalStrings.FtpDestinationExceptionMessage, pe, !pe.Message.Contains("Response: 550"));
            }
            catch (Exception e)
            {
                throw new DestinationException(MessageCodes.InitializationError, LocalStrings.FtpDestinationExceptionMessage, e, true);
            }
        }

        private void InitializeSftp(SftpClient client, FtpDestinationConfiguration configuration)
        {
            try
            {
                // Connect failures always pass true as the last flag; unlike the FTP path, no
                // reply code is checked.
                client.Connect();
            }
            catch (Exception e)
            {
                throw new DestinationException(MessageCodes.InitializationError, LocalStrings.FtpDestinationExceptionMessage, e, true);
            }
        }

        /// <summary>
        /// Closes whichever clients exist, FTP first. FTP close errors are logged as a
        /// FinalizationError warning and swallowed, while an exception from the SFTP Disconnect
        /// propagates. In both cases the finally block clears the field, so a later open creates a
        /// new client.
        /// </summary>
        protected override void CloseConnection()
        {
            var client = this.ftpClient;
            if (client != null)
            {
                try
                {
                    client.Close();
                }
                catch (Exception e)
                {
                    var logger = this.Destination.Logger;
                    logger.LogWarning(new DestinationException(MessageCodes.FinalizationError, LocalStrings.FtpDestinationExceptionMessage, e));
                }
                finally
                {
                    // Unhooking the trace handler stops the discarded client from holding a
                    // reference to this connection.
                    client.Trace -= OnTraceLog;
                    this.FtpClient = null;
                }
            }

            var sftpClient = this.sftpClient;
            if (sftpClient != null)
            {
                try
                {
                    sftpClient.Disconnect();
                }
                finally
                {
                    // Dispose runs even if Disconnect throws, so the client is released either
                    // way.
                    sftpClient.Dispose();
                    this.SftpClient = null;
                }
            }
        }

        internal Dart.PowerTCP.Ftp.Ftp FtpClient
        {
            get
            {
                // Double-checked locking on _syncRoot: the volatile field lets most reads skip the
                // lock, and the second check inside stops two threads from each creating a client.
                if (this.ftpClient == null)
                {
                    lock (this._syncRoot)
                    {
                        if (this.ftpClient == null)
                        {
                            Dart.PowerTCP.Ftp.Ftp client = new Dart.PowerTCP.Ftp.Ftp();
                                client.BlockSize = 102400; // 100 KB;
                                client.Restart = true;
                                // Binary mode sends files byte for byte, with no ASCII line-ending
                                // conversion.
                                client.FileType = Dart.PowerTCP.Ftp.FileType.Binary;
                            this.ftpClient = client;
                        }
                    }
                }
                return ftpClient;
            }
            private set
            {
                this.ftpClient = value;
            }
        }

        /// <summary>
        /// Writes each non-empty segment after masking, prefixed with &gt; for sent and &lt; for
        /// received.
        /// </summary>
        private void OnTraceLog(object sender, SegmentEventArgs e)
        {
            if (e.Segment != null)
            {
                string text = HidePassword(e.Segment.ToString().Trim());
                if (text != string.Empty)
                {
                    var logger = this.Destination.Logger;
                    logger.LogInfo(string.Format(" {0} {1}", e.Segment.Sent ? ">" : "<", text));
                }
            }
        }

        private static string HidePassword(string text)
        {
            // Line breaks become spaces and double spaces are halved in one pass, so the PASS
            // pattern matches on a single line. Example: pass Secret1 becomes PASS ***; the match
            // ignores case, but the replacement is always upper case.
            string strippedOfLineBreaks = text.Replace('\r', ' ').Replace('\n', ' ').Replace("  ", " ");
            return Regex.Replace(
                strippedOfLineBreaks,
                "PASS\\s+\\S+",
                "PASS ***",
                RegexOptions.IgnoreCase);
        }

        internal SftpClient SftpClient
        {
            get
            {
                if (this.sftpClient == null)
                {
                    lock (this._syncRoot)
                    {
                        if (this.sftpClient == null)
                        {
                            var configuration = this.Destination.Configuration as FtpDestinationConfiguration;
                            // A full address such as sftp://host:port/path gives its host and port.
                            string host = System.Uri.IsWellFormedUriString(configuration.Uri, UriKind.Absolute) ? new System.Uri(configuration.Uri).Host : configuration.Uri;
                            // The host, the port from GetPortNumber, the user name and the
                            // password are read once here, so configuration edits reach SFTP only
                            // after CloseConnection clears this client. A Uri that is not absolute
                            // is used as the host as it stands.
                            SftpClient client = new SftpClient(host, configuration.GetPortNumber(), configuration.UserName, configuration.Password);
                            this.sftpClient = client;
                        }
                    }
                }

                return sftpClient;
            }
            private set
            {
                this.sftpClient = value;
            }
        }
    }
}
