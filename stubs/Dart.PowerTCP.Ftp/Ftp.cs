// Stands in for the Ftp component of the commercial Dart PowerTCP FTP library (Dart.PowerTCP.Ftp.Ftp):
// only the members the FTP destination calls, handing the work on to FluentFTP. It logs in on its own
// at the first command and accepts the server's certificate as it comes.
using System;
using System.IO;
using System.Linq;
using System.Net;
using FluentFTP;
using FluentFTP.Exceptions;

namespace Dart.PowerTCP.Ftp
{
    public class Ftp
    {
        private FtpClient _client;

        /// <summary>
        /// The folder of the last CWD, made current again on a new connection.
        /// </summary>
        private string _workingDirectory;

        public string Server { get; set; }

        public int ServerPort { get; set; }

        public Security Security { get; set; }

        /// <summary>
        /// Milliseconds to wait for a connection or a reply.
        /// </summary>
        public int Timeout { get; set; }

        public bool Passive { get; set; } = true;

        public bool UseAuthentication { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }

        /// <summary>
        /// Bytes moved to the data connection at a time.
        /// </summary>
        public int BlockSize { get; set; } = 65536;

        /// <summary>
        /// Lets Put continue a remote file from an offset instead of writing it anew.
        /// </summary>
        public bool Restart { get; set; }

        public FileType FileType { get; set; }

        /// <summary>
        /// Raised for each command sent and each reply received.
        /// </summary>
        public event EventHandler<SegmentEventArgs> Trace;

        /// <summary>
        /// Sends a command on the control connection; a reply of 4xx or 5xx throws ProtocolException.
        /// </summary>
        public void SendCommand(string command)
        {
            Invoke(client =>
            {
                // The client remembers its working folder, so a folder change goes through it.
                if (command.StartsWith("CWD ", StringComparison.OrdinalIgnoreCase))
                {
                    client.SetWorkingDirectory(command.Substring(4));
                    _workingDirectory = client.GetWorkingDirectory();
                    return true;
                }
                FtpReply reply = client.Execute(command);
                if (!reply.Success)
                {
                    throw new ProtocolException(reply.Code, reply.Message);
                }
                return true;
            });
        }

        /// <summary>
        /// Lists the entries of a remote folder, without "." and "..".
        /// </summary>
        public ListEntry[] List(string path)
        {
            return Invoke(client => client.GetListing(path)
                .Where(item => item.Name != "." && item.Name != "..")
                .Select(item => new ListEntry(item.Name, item.Type == FtpObjectType.Directory, item.Size, item.Modified))
                .ToArray());
        }

        /// <summary>
        /// Writes the rest of the source stream to the remote file; with Restart and an offset above 0
        /// the stream continues the remote file, which then holds that many bytes (APPE).
        /// </summary>
        public void Put(Stream source, string remoteFileName, long remoteOffset)
        {
            if (remoteOffset > 0 && !Restart)
            {
                throw new InvalidOperationException("Restart is off: a remote file cannot be continued.");
            }
            Invoke(client =>
            {
                FtpDataType type = FtpDataType.Binary;
                using (Stream target = remoteOffset > 0 ? client.OpenAppend(remoteFileName, type, -1L) : client.OpenWrite(remoteFileName, type, -1L))
                {
                    byte[] buffer = new byte[BlockSize > 0 ? BlockSize : 65536];
                    int read;
                    while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        target.Write(buffer, 0, read);
                    }
                }
                FtpReply reply = client.GetReply();
                if (!reply.Success)
                {
                    throw new ProtocolException(reply.Code, reply.Message);
                }
                return true;
            });
        }

        /// <summary>
        /// Logs out and closes the control connection.
        /// </summary>
        public void Close()
        {
            FtpClient client = _client;
            _client = null;
            if (client != null)
            {
                try
                {
                    if (client.IsConnected)
                    {
                        client.Disconnect();
                    }
                }
                finally
                {
                    client.Dispose();
                }
            }
        }

        private T Invoke<T>(Func<FtpClient, T> work)
        {
            try
            {
                return work(Connect());
            }
            catch (FtpCommandException e)
            {
                throw new ProtocolException(e.CompletionCode, e.Message, e);
            }
        }

        private FtpClient Connect()
        {
            if (_client != null && _client.IsConnected)
            {
                return _client;
            }
            Close();
            var config = new FtpConfig
            {
                EncryptionMode = Security == Security.Implicit ? FtpEncryptionMode.Implicit
                    : Security == Security.Explicit ? FtpEncryptionMode.Explicit : FtpEncryptionMode.None,
                ValidateAnyCertificate = true,
                DataConnectionType = Passive ? FtpDataConnectionType.PASV : FtpDataConnectionType.PORT,
                ConnectTimeout = Timeout,
                ReadTimeout = Timeout,
                DataConnectionConnectTimeout = Timeout,
                DataConnectionReadTimeout = Timeout,
                TransferChunkSize = BlockSize,
                RetryAttempts = 1,
                TimeConversion = FtpDate.LocalTime,
            };
            NetworkCredential credentials = UseAuthentication
                ? new NetworkCredential(Username, Password)
                : new NetworkCredential("anonymous", "anonymous");
            var client = new FtpClient(Server, credentials, ServerPort, config);
            client.LegacyLogger = OnLog;
            try
            {
                client.Connect();
                if (_workingDirectory != null)
                {
                    client.SetWorkingDirectory(_workingDirectory);
                }
            }
            catch
            {
                client.Dispose();
                throw;
            }
            _client = client;
            return client;
        }

        private void OnLog(FtpTraceLevel level, string message)
        {
            EventHandler<SegmentEventArgs> handler = Trace;
            if (handler == null || message == null)
            {
                return;
            }
            // The client writes a command as "Command:  TEXT" and a reply as "Response: TEXT".
            const string Command = "Command:";
            const string Response = "Response:";
            if (message.StartsWith(Command, StringComparison.Ordinal))
            {
                handler(this, new SegmentEventArgs(new Segment(true, message.Substring(Command.Length).Trim())));
            }
            else if (message.StartsWith(Response, StringComparison.Ordinal))
            {
                handler(this, new SegmentEventArgs(new Segment(false, message.Substring(Response.Length).Trim())));
            }
        }
    }
}
