/*
 * Starts one ProFTPD per test class and drives the FTP destination through it: worker runs, direct
 * calls on Files, the self-test, consistency checks and the settings dialog, each checked against
 * the files on disk in the server's home. The fixture writes everything into a temporary root (a
 * self-signed certificate, an RSA host key, a user file with an openssl password hash and a
 * configuration with three listeners), starts proftpd in the foreground and waits until every port
 * accepts a connection. Each FtpTests instance gets its own writable folder in the home, a local
 * source folder and a log list that every logger fills, which the tests search for FTP commands
 * and retry messages. DropSessions kills the per-session processes to simulate a broken
 * connection, and the fixture's Dispose stops the server and deletes the root.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using DestinationsExample;
using Net.Tortevik.Destination.CommonControls.Configuration;
using Net.Tortevik.Destination.Core;
using Net.Tortevik.Destination.FTP;
using Net.Tortevik.Destination.Resources;
using Xunit;

using static Backend.Tests.Dialogs;

namespace Backend.Tests
{
    /// <summary>
    /// Starts ProFTPD on 127.0.0.1 with free ports: plain and explicit FTPS on one port, implicit
    /// FTPS on another, SFTP (mod_sftp) on a third, one virtual user whose home is a temporary folder.
    /// The certificate and the host key are made with openssl at start.
    /// </summary>
    public class FtpServerFixture : IDisposable
    {
        public const string User = "tester";
        public const string Password = "secret";
        /// <summary>
        /// The GUID keeps each fixture's certificate, keys, config and home apart from those of
        /// other runs.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "ftp-tests-" + Guid.NewGuid().ToString("N"));
        private readonly Process _server;

        public FtpServerFixture()
        {
            Home = Directory.CreateDirectory(Path.Combine(_root, "home")).FullName;
            // All three ports are chosen before the config is written, since each one is written
            // into it.
            FtpPort = TestSettings.FreePort();
            ImplicitPort = TestSettings.FreePort();
            SftpPort = TestSettings.FreePort();
            // The server runs as nobody, as the config sets it, so the root must be traversable
            // and the home writable by any user.
            Run("chmod", "755 " + _root);
            Run("chmod", "777 " + Home);
            // -nodes leaves the key unencrypted, so proftpd reads it without a passphrase, and the
            // CN matches the address the clients connect to.
            Run("openssl", string.Format("req -x509 -newkey rsa:2048 -nodes -days 2 -subj /CN=127.0.0.1 -keyout {0}/tls.key -out {0}/tls.crt", _root));
            // -traditional writes the key in the PKCS#1 RSA form rather than PKCS#8.
            Run("openssl", string.Format("genrsa -traditional -out {0}/host.key 2048", _root));
            // passwd -6 prints a SHA-512 crypt hash followed by a newline, which Trim removes
            // before the hash goes into the user file.
            var hash = Run("openssl", "passwd -6 " + Password).Trim();
            // The fields are name, hash, uid, gid, an empty comment, home and shell; 65534 is the
            // id the file gives both user and group.
            File.WriteAllText(Path.Combine(_root, "users"), string.Format("{0}:{1}:65534:65534::{2}:/bin/sh\n", User, hash, Home));
            // Leaves the user file and the host key readable and writable by their owner only.
            Run("chmod", string.Format("600 {0}/users {0}/host.key", _root));
            // The shared block goes into the main server and into each VirtualHost through {4}, so
            // every listener has the same user file, home as root (DefaultRoot ~), overwrite,
            // restart of uploads at an offset (AllowStoreRestart) and TLS files.
            var common = string.Format("AuthOrder mod_auth_file.c\nAuthUserFile {0}/users\nDefaultRoot ~\nRequireValidShell off\nAllowOverwrite on\nAllowStoreRestart on\n" +
                                       "TLSRSACertificateFile {0}/tls.crt\nTLSRSACertificateKeyFile {0}/tls.key\n", _root);
            // {0} is the root, {1} to {3} the plain, implicit and SFTP ports, {4} the shared
            // block; the main server has TLSRequired off, so one port serves both plain FTP and
            // AUTH TLS, while the first VirtualHost requires implicit TLS and the second runs
            // SFTP.
            File.WriteAllText(Path.Combine(_root, "proftpd.conf"), string.Format(
                "ServerType standalone\nDefaultAddress 127.0.0.1\nSocketBindTight on\nUseIPv6 off\nPort {1}\nUser nobody\nGroup nogroup\n" +
                "PidFile {0}/proftpd.pid\nScoreboardFile {0}/scoreboard\nWtmpLog off\nUseReverseDNS off\nDelayEngine off\n" +
                "ModulePath /usr/lib/proftpd\nLoadModule mod_tls.c\nLoadModule mod_sftp.c\n{4}" +
                "TLSEngine on\nTLSRequired off\nTLSOptions NoSessionReuseRequired\n" +
                "<VirtualHost 127.0.0.1>\nPort {2}\n{4}TLSEngine on\nTLSRequired on\nTLSOptions UseImplicitSSL NoSessionReuseRequired\n</VirtualHost>\n" +
                "<VirtualHost 127.0.0.1>\nPort {3}\n{4}SFTPEngine on\nSFTPHostKey {0}/host.key\n</VirtualHost>\n",
                _root, FtpPort, ImplicitPort, SftpPort, common));
            // -n keeps proftpd in the foreground, so this Process is the listening server that
            // Dispose kills and whose children DropSessions ends; -q quiets it and -c names the
            // config.
            _server = Process.Start(new ProcessStartInfo("proftpd", string.Format("-n -q -c {0}/proftpd.conf", _root)) { UseShellExecute = false });
            // Tests start only once all three listeners accept connections.
            foreach (var port in new[] { FtpPort, ImplicitPort, SftpPort })
                WaitForPort(port);
        }

        public string Home { get; private set; }
        public int FtpPort { get; private set; }
        public int ImplicitPort { get; private set; }
        public int SftpPort { get; private set; }

        /// <summary>
        /// A new folder in the user's home that the server may write to.
        /// </summary>
        public string CreateFolder()
        {
            var name = Guid.NewGuid().ToString("N");
            // 777 lets the server, running as nobody, write here while the test process also
            // writes, ages and lists files in the same folder.
            Run("chmod", "777 " + Directory.CreateDirectory(Path.Combine(Home, name)).FullName);
            return name;
        }

        /// <summary>
        /// Ends the open sessions, as a dropped connection does.
        /// </summary>
        public void DropSessions()
        {
            // A standalone ProFTPD forks a child process per session, so killing the server's
            // children breaks every open connection while the listener keeps running.
            Run("pkill", "-P " + _server.Id);
        }

        public void Dispose()
        {
            // kill sends SIGTERM; the wait is capped at ten seconds before the root is deleted.
            Run("kill", _server.Id.ToString());
            _server.WaitForExit(10000);
            Directory.Delete(_root, true);
        }

        private void WaitForPort(int port)
        {
            // Up to 100 attempts about 100 ms apart, so roughly ten seconds plus connect time
            // before the TimeoutException.
            for (var i = 0; i < 100; i++)
            {
                try
                {
                    // A completed connect proves the port is listening; the client is closed right
                    // away.
                    using (new TcpClient("127.0.0.1", port))
                        return;
                }
                catch (SocketException)
                {
                    // If proftpd has already exited, for example on a bad config, the test fails
                    // at once with its exit code instead of waiting out the loop.
                    if (_server.HasExited)
                        throw new InvalidOperationException("proftpd ended with " + _server.ExitCode);
                    Thread.Sleep(100);
                }
            }
            throw new TimeoutException("proftpd does not listen on " + port);
        }

        private static string Run(string file, string arguments)
        {
            var info = new ProcessStartInfo(file, arguments) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            using (var process = Process.Start(info))
            {
                // Standard output is read to the end before WaitForExit, so the process is never
                // left blocked writing to a full pipe.
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                // A non-zero exit becomes an exception carrying the command and its error output,
                // which aborts the fixture or the calling step.
                if (process.ExitCode != 0)
                    throw new InvalidOperationException(file + " " + arguments + ": " + process.StandardError.ReadToEnd());
                return output;
            }
        }
    }

    /// <summary>
    /// The FTP destination against ProFTPD: plain FTP from the worker as the example runs it, FTPS
    /// and SFTP through the destination's Files (the worker refuses them at licence level 0).
    /// </summary>
    public class FtpTests : IClassFixture<FtpServerFixture>, IDisposable
    {
        /// <summary>
        /// Shared by every test in the class, while the fields below are made fresh for each test
        /// instance.
        /// </summary>
        private readonly FtpServerFixture _server;
        private readonly string _folder;
        private readonly string _source = Path.Combine(Path.GetTempPath(), "ftp-source-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Filled by the loggers of both Create and Run, so each test searches every message its
        /// destinations and worker logged.
        /// </summary>
        private readonly List<string> _log = new List<string>();

        public FtpTests(FtpServerFixture server)
        {
            _server = server;
            // A new folder per test keeps ServerFiles limited to this test's uploads although the
            // server and its home are shared.
            _folder = server.CreateFolder();
            Directory.CreateDirectory(_source);
        }

        public void Dispose()
        {
            Directory.Delete(_source, true);
        }

        private string ServerFolder
        {
            get { return Path.Combine(_server.Home, _folder); }
        }

        private FileInfo Local(string name, int length)
        {
            var path = Path.Combine(_source, name);
            var data = new byte[length];
            // Seeding with the length makes the content repeatable, and files of different lengths
            // get different bytes.
            new Random(length).NextBytes(data);
            File.WriteAllBytes(path, data);
            return new FileInfo(path);
        }

        private FtpDestinationConfiguration Configure(FtpProtocol protocol = FtpProtocol.Ftp, string password = FtpServerFixture.Password, string folder = null)
        {
            folder = folder ?? _folder;
            // KeepMonths 1 is what the cleanup test relies on: a file aged two months goes, a new
            // one stays.
            var configuration = new FtpDestinationConfiguration(Guid.NewGuid())
            {
                Protocol = protocol,
                UserName = FtpServerFixture.User,
                Password = password,
                KeepInfo = new DefaultBackupKeepInfo { KeepMonths = 1 },
                JobDescription = new ExampleJobDescription(Path.Combine(_source, "external")),
            };
            // SFTP takes host, port and folder as separate fields; plain and FTPS take a single
            // ftp URL with the port and folder in it.
            if (protocol == FtpProtocol.Sftp)
            {
                configuration.Uri = "127.0.0.1";
                configuration.Port = _server.SftpPort;
                configuration.Path = folder;
            }
            else
            {
                // Implicit FTPS has its own listener; plain and explicit FTPS share the main port.
                var port = protocol == FtpProtocol.SslImplicit ? _server.ImplicitPort : _server.FtpPort;
                configuration.Uri = string.Format("ftp://127.0.0.1:{0}/{1}", port, folder);
            }
            return configuration;
        }

        private IBackupDestination Create(FtpDestinationConfiguration configuration, Action<string> onLog = null)
        {
            // The logger is attached through BackupDestinationBase; each message goes into _log
            // and then to onLog, which the dropped-connection test uses to act when a given part
            // starts.
            var destination = configuration.CreateDestination();
            var logger = new DefaultLogger();
            logger.OnLog += (sender, e) =>
            {
                _log.Add(e.Record.Message);
                onLog?.Invoke(e.Record.Message);
            };
            ((BackupDestinationBase)destination).SetLogger(logger);
            return destination;
        }

        /// <summary>
        /// The worker gets its own logger writing into _log and a destination created here, with
        /// the same call shape as in the Dropbox tests.
        /// </summary>
        private DestinationsWorkerResult Run(FtpDestinationConfiguration configuration, List<DestinationException> errors, params FileInfo[] files)
        {
            var logger = new DefaultLogger();
            logger.OnLog += (sender, e) => _log.Add(e.Record.Message);
            var worker = new DestinationsWorker { Logger = logger };
            worker.AddDestination(configuration.CreateDestination());
            return worker.Run(files, () => false, errors.Add, "data", null);
        }

        private string[] ServerFiles()
        {
            // Only file names, sorted, so comparisons ignore listing order; subfolders are not
            // listed.
            return Directory.GetFiles(ServerFolder).Select(Path.GetFileName).OrderBy(x => x).ToArray();
        }

        [Fact]
        public void Worker_uploads_files_then_search_delete_and_cleanup_work()
        {
            var errors = new List<DestinationException>();
            var configuration = Configure();
            // TraceLog puts the FTP commands into the log, where "> PASV" shows passive mode is
            // used when DataConnection is left as is.
            configuration.TraceLog = true;
            var a = Local("a.zip", 5000);

            var result = Run(configuration, errors, a, Local("b.bak", 300));

            Assert.Empty(errors);
            Assert.Equal(DestinationResult.State.Success, result.Items.Single().Result);
            Assert.Equal(new[] { "a.zip", "b.bak" }, ServerFiles());
            // Compares bytes, so a truncated or altered upload fails even when the name is right.
            Assert.Equal(File.ReadAllBytes(a.FullName), File.ReadAllBytes(Path.Combine(ServerFolder, "a.zip")));
            Assert.Contains(_log, x => x.Contains("> PASV"));

            var files = Create(configuration).Files;
            Assert.Equal(new[] { "a.zip" }, files.Search("", "*.zip").Select(x => x.Name));
            files.DeleteFile("b.bak");
            // Aged two months, a.zip is past KeepMonths 1, while c.zip, just written, stays.
            File.SetLastWriteTime(Path.Combine(ServerFolder, "a.zip"), DateTime.Now.AddMonths(-2));
            File.WriteAllText(Path.Combine(ServerFolder, "c.zip"), "new");
            File.WriteAllText(Path.Combine(ServerFolder, "d.tmp"), "left behind");
            // d.tmp is removed in the same cleanup, two days being past the temporary-file limit
            // that the time-zone test places between 20 and 30 hours.
            File.SetLastWriteTime(Path.Combine(ServerFolder, "d.tmp"), DateTime.Now.AddDays(-2));
            files.Cleanup(new ExampleCleanupHandler(), () => false);
            Assert.Equal(new[] { "c.zip" }, ServerFiles());
        }

        [Fact]
        public void Active_data_connection_uploads_a_file()
        {
            var configuration = Configure();
            configuration.DataConnection = FtpDataConnection.Active;
            configuration.TraceLog = true;

            Create(configuration).Files.UploadFile(Local("a.zip", 100));

            Assert.Equal(new[] { "a.zip" }, ServerFiles());
            // "> PORT" in the trace shows the active data connection was used for the upload.
            Assert.Contains(_log, x => x.Contains("> PORT"));
        }

        [Fact]
        public void Listing_dates_are_local_times_for_cleanup()
        {
            // TZ is switched to Tokyo and the cached zone cleared so that local times are taken in
            // that zone; the finally block restores the variable and clears the cache again.
            var zone = Environment.GetEnvironmentVariable("TZ");
            Environment.SetEnvironmentVariable("TZ", "Asia/Tokyo");
            TimeZoneInfo.ClearCachedData();
            try
            {
                File.WriteAllText(Path.Combine(ServerFolder, "fresh.tmp"), "x");
                // Tokyo is nine hours from UTC, so reading the listed times in the wrong zone
                // shifts both ages by nine hours against the ten that separate these two files.
                File.SetLastWriteTime(Path.Combine(ServerFolder, "fresh.tmp"), DateTime.Now.AddHours(-20));
                File.WriteAllText(Path.Combine(ServerFolder, "stale.tmp"), "x");
                File.SetLastWriteTime(Path.Combine(ServerFolder, "stale.tmp"), DateTime.Now.AddHours(-30));

                Create(Configure()).Files.Cleanup(new ExampleCleanupHandler(), () => false);

                Assert.Equal(new[] { "fresh.tmp" }, ServerFiles());
            }
            finally
            {
                Environment.SetEnvironmentVariable("TZ", zone);
                TimeZoneInfo.ClearCachedData();
            }
        }

        [Fact]
        public void A_part_after_a_dropped_connection_continues_the_file_in_its_folder()
        {
            var configuration = Configure();
            // With 1000-byte parts a 3500-byte file goes up as 0–1000, 1000–2000, 2000–3000 and
            // 3000–3500.
            configuration.PartLength = 1000;
            var file = Local("a.zip", 3500);
            var dropped = false;
            var destination = Create(configuration, message =>
            {
                // Sessions are dropped once, as the second part starts; the flag stops the retry,
                // which logs the same message, from dropping them again.
                if (!dropped && message == "Uploading part from 1000 to 2000 bytes.")
                {
                    dropped = true;
                    _server.DropSessions();
                }
            });

            destination.Files.UploadFile(file);

            // The retry message shows the drop was noticed, the byte comparison shows the file was
            // completed, and no a.zip in the home shows the resumed part went to the configured
            // folder after the new login.
            Assert.Contains(Strings.TryingActionAgain, _log);
            Assert.Equal(File.ReadAllBytes(file.FullName), File.ReadAllBytes(Path.Combine(ServerFolder, "a.zip")));
            Assert.False(File.Exists(Path.Combine(_server.Home, "a.zip")));
        }

        [Fact]
        public void Worker_rolls_back_the_uploaded_files_when_one_fails()
        {
            var errors = new List<DestinationException>();

            // missing.zip is never created, so its upload fails after a.zip went up.
            var result = Run(Configure(), errors, Local("a.zip", 100), new FileInfo(Path.Combine(_source, "missing.zip")));

            Assert.NotEqual(DestinationResult.State.Success, result.Items.Single().Result);
            // An empty folder shows the already uploaded a.zip was removed again.
            Assert.Empty(ServerFiles());
        }

        [Fact]
        public void Test_round_trips_a_file_and_consistency_flags_empty_host_and_user()
        {
            var destination = Create(Configure());
            destination.Test.Test();
            Assert.Empty(ServerFiles());
            // With PartLength left unset, the self-test file is logged as uploaded whole.
            Assert.Contains(_log, x => x.StartsWith("Uploading whole file"));

            var empty = Configure();
            empty.Uri = "";
            empty.UserName = "";
            var consistency = empty.CreateDestination().Consistency;
            consistency.CheckConsistency();
            // An empty host is an error but an empty user name only a warning.
            Assert.Equal(ConsistencyType.Error, consistency.SearchMessage(FtpDestinationConsistency.ConsistencyCodeEmptyUri).Type);
            Assert.Equal(ConsistencyType.Warning, consistency.SearchMessage(FtpDestinationConsistency.ConsistencyCodeEmptyUserName).Type);
            var e = Assert.Throws<DestinationException>(() => empty.CreateDestination().Test.Test());
            // The error alone makes the self-test throw with code 1000 without connecting.
            Assert.Equal(1000, e.Code);
        }

        [Fact]
        public void Dialog_shows_the_ftp_settings_and_saves_the_edited_server()
        {
            OnDialogThread(() =>
            {
                var configuration = Configure();
                var control = new ConfigurationControl { Dock = DockStyle.Fill };
                using (var form = new Form())
                {
                    form.Controls.Add(control);
                    control.Configuration = configuration;
                    form.Show();
                    var ftpControl = FindAll<FtpConfigurationControl>(control).Single();
                    // The URI box is found as the only TextBox showing the configured URI.
                    var uriBox = FindAll<TextBox>(ftpControl).Single(x => x.Text == configuration.Uri);
                    var saved = false;
                    control.ConfirmConfiguration += (sender, e) => saved = true;
                    var checkedOnce = false;
                    control.ConsistencyCheckComplete += (sender, e) => checkedOnce = true;
                    // Waits for the first consistency check to finish so it cannot race the edit
                    // below.
                    Until(() => checkedOnce);

                    uriBox.Text = configuration.Uri + "/sub";
                    // OK raises ConfirmConfiguration and stores the edited URI while the user name
                    // stays unchanged.
                    control.okButton.PerformClick();

                    Assert.True(saved);
                    Assert.Equal(configuration.Uri + "/sub", ((FtpDestinationConfiguration)control.Configuration).Uri);
                    Assert.Equal(configuration.UserName, ((FtpDestinationConfiguration)control.Configuration).UserName);
                }
            });
        }

        [Theory]
        [InlineData(FtpProtocol.SslExplicit)]
        [InlineData(FtpProtocol.SslImplicit)]
        [InlineData(FtpProtocol.Sftp)]
        public void Secure_protocols_are_refused_at_level_0_but_their_files_transfer(FtpProtocol protocol)
        {
            var configuration = Configure(protocol);
            configuration.PartLength = 1000;
            var destination = Create(configuration);
            string message;
            // CheckExecution refuses the secure protocol and names it in its message, yet the
            // calls on Files below still transfer.
            Assert.False(destination.CheckExecution(out message));
            Assert.Contains(protocol.ToString(), message);

            // With 1000-byte parts the 2500-byte file goes up in three parts, the last one 500
            // bytes.
            var big = Local("big.zip", 2500);
            destination.Files.UploadFiles(new[] { big, Local("small.bak", 10) });

            Assert.Equal(new[] { "big.zip", "small.bak" }, ServerFiles());
            Assert.Equal(File.ReadAllBytes(big.FullName), File.ReadAllBytes(Path.Combine(ServerFolder, "big.zip")));
            Assert.True(destination.Files.IsFileExists("big.zip"));
            Assert.Equal(new[] { "small.bak" }, destination.Files.Search("", "*.bak").Select(x => x.Name));
            destination.Files.DeleteFile("big.zip");
            Assert.Equal(new[] { "small.bak" }, ServerFiles());
        }

        [Fact]
        public void Sftp_full_address_gives_its_host_and_port_and_without_a_port_the_protocol_default()
        {
            var configuration = Configure(FtpProtocol.Sftp);
            configuration.Uri = string.Format("sftp://127.0.0.1:{0}/", _server.SftpPort);
            // Port 0 leaves the port to be read from the sftp URL, which carries the SFTP
            // listener's port.
            configuration.Port = 0;

            Create(configuration).Files.UploadFile(Local("a.zip", 10));

            Assert.Equal(new[] { "a.zip" }, ServerFiles());
            configuration.Uri = "sftp://backup.example.com/daily";
            // An sftp URL without a port gives 22.
            Assert.Equal(22, configuration.GetPortNumber());
        }

        [Fact]
        public void Upload_in_parts_writes_the_whole_file()
        {
            var configuration = Configure();
            configuration.PartLength = 1000;
            var file = Local("a.zip", 3500);

            Create(configuration).Files.UploadFile(file);

            Assert.Equal(File.ReadAllBytes(file.FullName), File.ReadAllBytes(Path.Combine(ServerFolder, "a.zip")));
            // 3500 bytes in 1000-byte parts make four parts, the last one 500 bytes long.
            Assert.Equal(4, _log.Count(x => x.StartsWith("Uploading part from")));
            Assert.Contains("Uploading part from 3000 to 3500 bytes.", _log);
        }

        [Fact]
        public void Missing_remote_folder_fails_at_once_without_further_attempts()
        {
            var errors = new List<DestinationException>();

            // "missing" was never created on the server, so changing into it is answered with 550.
            var result = Run(Configure(folder: "missing"), errors, Local("a.zip", 10));

            Assert.NotEqual(DestinationResult.State.Success, result.Items.Single().Result);
            var error = errors.Single();
            Assert.Equal(3001, error.Code);
            // CanAttempt false marks the error as final, so a missing folder is not retried.
            Assert.False(error.CanAttempt);
            Assert.Contains("Response: 550", error.InnerException.Message);
        }

        [Fact]
        public void Wrong_password_is_refused_and_each_attempt_logs_in_anew()
        {
            // The server answers 530, the login refusal.
            var configuration = Configure(password: "wrong");
            configuration.TraceLog = true;
            var destination = Create(configuration);

            var e = Assert.Throws<DestinationException>(() => destination.Test.Test());

            Assert.Equal(3001, e.Code);
            Assert.Contains("Response: 530", e.InnerException.Message);
            // Each retry sends PASS again, so the number of logins is the number of retry messages
            // plus the first attempt.
            Assert.Equal(_log.Count(x => x == Strings.TryingActionAgain) + 1, _log.Count(x => x.Contains("> PASS")));
            // No CWD is sent, since no login ever succeeds.
            Assert.DoesNotContain(_log, x => x.Contains("> CWD"));
        }
    }
}
