/*
 * Runs the SkyDrive destination against a local Live API server process, started once for the test
 * class by LiveApiFixture, which stores uploaded items as plain files so tests can check them on
 * disk. The fixture waits for the server's "Listening" line, drains its later output on a
 * background thread and points the SkyDrive.* settings at its URLs before any test runs.
 * SkyDriveTests builds configurations with NewConfiguration and authorizes them either through the
 * token endpoint directly in SignedIn or through the settings control. Each test instance owns a
 * temporary folder for local files and external data, deleted in Dispose, while the server's
 * folder lasts until the fixture is disposed, so tests that store files use their own remote
 * folders.
 */
using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Authentication;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using DestinationsExample;
using Net.Tortevik.Destination.Core;
using Net.Tortevik.Destination.SkyDrive;
using Net.Tortevik.Destination.SkyDrive.Business;
using Net.Tortevik.Destination.SkyDrive.Controls;
using Newtonsoft.Json.Linq;
using Xunit;

using static Backend.Tests.Dialogs;

namespace Backend.Tests
{
    /// <summary>
    /// Starts the Live API stand-in (stubs/LiveApi) on a free port of 127.0.0.1, with a quota of
    /// 10 MB, and points the SkyDrive.* settings at it.
    /// </summary>
    public class LiveApiFixture : IDisposable
    {
        /// <summary>
        /// Passed to the server with --quota; a file of Quota + 1 bytes is larger than the free
        /// space however much other tests have stored.
        /// </summary>
        public const long Quota = 10000000;
        /// <summary>
        /// The server stores its items under the "server" subfolder, and Stored maps a remote path
        /// into it.
        /// </summary>
        public readonly string Root = Path.Combine(Path.GetTempPath(), "live-tests-" + Guid.NewGuid().ToString("N"));
        public readonly string BaseUri;
        private readonly Process _server;

        public LiveApiFixture()
        {
            // The port comes from TestSettings.FreePort and is used both to start the server and
            // to build BaseUri.
            var port = TestSettings.FreePort();
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LiveApi.exe");
            var arguments = string.Format("{0} \"{1}\" --quota {2}", port, Path.Combine(Root, "server"), Quota);
            // Under Mono the executable is launched through mono with its quoted path as the first
            // argument; otherwise it runs directly, with the port, the quoted storage folder and
            // the quota as arguments.
            var mono = Type.GetType("Mono.Runtime") != null;
            _server = Process.Start(new ProcessStartInfo(mono ? "mono" : exe, mono ? "\"" + exe + "\" " + arguments : arguments)
            {
                UseShellExecute = false, RedirectStandardOutput = true, CreateNoWindow = true
            });
            // This read blocks until the server writes its first line, so the settings below are
            // only set once it is listening.
            Assert.StartsWith("Listening", _server.StandardOutput.ReadLine());
            // The request log is read and dropped, so the stand-in never blocks on a full pipe.
            new Thread(() => _server.StandardOutput.ReadToEnd()) { IsBackground = true }.Start();
            BaseUri = "http://127.0.0.1:" + port;
            TestSettings.Set("SkyDrive.ApiUrl", BaseUri + "/v5.0/");
            TestSettings.Set("SkyDrive.TokenUrl", BaseUri + "/oauth20_token.srf");
            TestSettings.Set("SkyDrive.AuthorizeUrl", BaseUri + "/oauth20_authorize.srf");
        }

        /// <summary>A code from the stand-in's sign-in page, as the user would copy it.</summary>
        public string GetCode()
        {
            // A GET to the authorize URL with response_type=code returns the code as the whole
            // reply body.
            using (var client = new WebClient())
                return client.DownloadString(BaseUri + "/oauth20_authorize.srf?client_id=YOUR_CLIENT_ID&response_type=code");
        }

        public string Stored(string path)
        {
            return Path.Combine(Root, "server", path);
        }

        public void Dispose()
        {
            // Kill throws InvalidOperationException when the process has already exited; it is
            // ignored so the process is still disposed and the folder still deleted, with a failed
            // delete ignored as well.
            try { _server.Kill(); } catch (InvalidOperationException) { }
            _server.Dispose();
            try { Directory.Delete(Root, true); } catch (IOException) { }
        }
    }

    /// <summary>
    /// The class fixture gives every test in this class the same server instance.
    /// </summary>
    public class SkyDriveTests : IClassFixture<LiveApiFixture>, IDisposable
    {
        private readonly LiveApiFixture _live;
        /// <summary>
        /// A new GUID per instance keeps the local files and external data of separate tests apart.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "skydrive-test-" + Guid.NewGuid().ToString("N"));

        public SkyDriveTests(LiveApiFixture live)
        {
            _live = live;
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            // A failed delete is ignored so cleanup never fails the test.
            try { Directory.Delete(_dir, true); } catch (IOException) { }
        }

        private SkyDriveDestinationConfiguration NewConfiguration(string path)
        {
            return new SkyDriveDestinationConfiguration(Guid.NewGuid())
            {
                JobDescription = new ExampleJobDescription(Path.Combine(_dir, "external")),
                KeepInfo = new DefaultBackupKeepInfo(),
                Path = path
            };
        }

        /// <summary>Trades a code for tokens at the token endpoint and stores them.</summary>
        private SkyDriveDestinationConfiguration SignedIn(string path)
        {
            var configuration = NewConfiguration(path);
            using (var client = new WebClient())
            {
                // Posts an authorization_code grant with a code from the sign-in page, then parses
                // the JSON reply and stores it with SaveAuthInfo, skipping the control and its
                // prompt.
                var reply = client.UploadValues(_live.BaseUri + "/oauth20_token.srf", new NameValueCollection
                {
                    { "grant_type", "authorization_code" }, { "code", _live.GetCode() },
                    { "client_id", "YOUR_CLIENT_ID" }, { "client_secret", "YOUR_CLIENT_SECRET" }
                });
                configuration.SaveAuthInfo(JObject.Parse(Encoding.UTF8.GetString(reply)));
            }
            return configuration;
        }

        private FileInfo LocalFile(string name, string text)
        {
            var path = Path.Combine(_dir, name);
            File.WriteAllText(path, text);
            return new FileInfo(path);
        }

        [Fact]
        public void SignInFromTheSettingsViewSavesTheTokenAndShowsTheUser()
        {
            OnDialogThread(() =>
            {
                var configuration = NewConfiguration("Backups");
                using (var form = new Form())
                {
                    var control = new SkyDriveConfigurationControl { Configuration = configuration, Dock = DockStyle.Fill };
                    form.Controls.Add(control);
                    form.Show();
                    // Fetched before the click, because the click blocks in the modal prompt and
                    // the timer must have the code ready.
                    var code = _live.GetCode();
                    // The prompt is modal: a timer on this thread pastes the code into it and confirms.
                    var timer = new System.Windows.Forms.Timer { Interval = 100 };
                    timer.Tick += (sender, e) =>
                    {
                        // Each tick looks for an open form named AuthorizationCodeForm and returns
                        // until it appears; stopping the timer first makes the code be pasted and
                        // confirmed only once.
                        var prompt = Application.OpenForms.Cast<Form>().FirstOrDefault(x => x.Name == "AuthorizationCodeForm");
                        if (prompt == null) return;
                        timer.Stop();
                        prompt.Controls.Find("codeTextBox", true)[0].Text = code;
                        ((Button)prompt.Controls.Find("okButton", true)[0]).PerformClick();
                    };
                    // Started before the click, since the click does not return while the modal
                    // prompt is open and only the timer can answer it.
                    timer.Start();
                    ((Button)control.Controls.Find("authorizeButton", true)[0]).PerformClick();

                    // Polled because the user name is fetched after the prompt closes.
                    Until(() => control.Controls.Find("userLabel", true).Any(x => x.Text == "Test User"));
                    Assert.Equal("Backups", control.Controls.Find("pathTextBox", true)[0].Text);
                    Assert.True(((SkyDriveConfigurationInfo)configuration.ConfigurationInfo).IsAuthorized());
                    Assert.NotNull(configuration.GetAuthInfo());
                }
            });
        }

        [Fact]
        public void AReplacedConfigurationIsShownAndEditedInTheSettingsView()
        {
            OnDialogThread(() =>
            {
                using (var form = new Form())
                {
                    var control = new SkyDriveConfigurationControl { Configuration = SignedIn("First"), Dock = DockStyle.Fill };
                    form.Controls.Add(control);
                    form.Show();
                    // A second signed-in configuration, so the control is switched to an
                    // authorized configuration with a different path.
                    var second = SignedIn("Second");

                    // The control must now show the second configuration's path and write edits
                    // into it.
                    control.Configuration = second;

                    var pathBox = control.Controls.Find("pathTextBox", true)[0];
                    Until(() => pathBox.Text == "Second");
                    pathBox.Text = "Edited";
                    // The edit lands in the second configuration, showing the text box is bound to
                    // the one set last.
                    Assert.Equal("Edited", second.Path);
                }
            });
        }

        [Fact]
        public void FoldersCreatedWithoutAParentGoIntoTheRoot()
        {
            var destination = Created(SignedIn(string.Empty));
            // The explorer talks to the server through the connection's provider.
            var explorer = new SkyDriveExplorer(((SkyDriveDestinationConnection)destination.Connection).Provider);

            // A null parent puts the first name in the root, and each following name is created
            // inside the one before, giving Rooted/Inner.
            explorer.CreateFolder(null, new[] { "Rooted", "Inner" });

            Assert.True(Directory.Exists(_live.Stored("Rooted/Inner")));
        }

        [Fact]
        public void WorkerUploadsOverwritesAndVerifiesThenSearchDeleteAndCleanup()
        {
            var configuration = SignedIn("Backups/Daily");
            // Thirty kept days: b.bak is later dated forty days back, so cleanup removes it, while
            // a.zip stays.
            configuration.KeepInfo.KeepDays = 30;
            var destination = Created(configuration);
            var worker = new DestinationsWorker { JobDescription = configuration.JobDescription, Logger = new DefaultLogger() };
            worker.AddDestination(destination);
            var errors = 0;
            var files = new[] { LocalFile("a.zip", "first"), LocalFile("b.bak", "second"), LocalFile("c.zip", "third") };
            // Run gives one result item per file, and each must be a success.
            var result = worker.Run(files, () => false, e => errors++, "backup", null);
            Assert.Equal(0, errors);
            Assert.All(result.Items, x => Assert.Equal(DestinationResult.State.Success, x.Result));
            Assert.Equal("second", File.ReadAllText(_live.Stored("Backups/Daily/b.bak")));

            // The same name again replaces the content of the stored file.
            worker.Run(new[] { LocalFile("a.zip", "first, longer") }, () => false, e => errors++, "backup", null);
            Assert.Equal(0, errors);
            // Uploading the same name again replaces the stored content.
            Assert.Equal("first, longer", File.ReadAllText(_live.Stored("Backups/Daily/a.zip")));

            Assert.Equal(new[] { "a.zip", "c.zip" }, destination.Files.Search(string.Empty, "*.zip").Select(x => x.Name).OrderBy(x => x));
            destination.Files.DeleteFile("c.zip");
            Assert.False(File.Exists(_live.Stored("Backups/Daily/c.zip")));

            // The server reports the stored file's last write time, so backdating it on disk makes
            // cleanup treat b.bak as forty days old.
            File.SetLastWriteTimeUtc(_live.Stored("Backups/Daily/b.bak"), DateTime.UtcNow.AddDays(-40));
            destination.Files.Cleanup(new ExampleCleanupHandler(), () => false);
            Assert.False(File.Exists(_live.Stored("Backups/Daily/b.bak")));
            Assert.True(File.Exists(_live.Stored("Backups/Daily/a.zip")));
        }

        [Fact]
        public void AnExpiredTokenIsRefreshedAndSavedBeforeUse()
        {
            var configuration = SignedIn("Refreshed");
            var old = configuration.GetAuthInfo();
            // An expiry a minute in the past makes Test refresh before use, and the new access
            // token, refresh token and expiry are stored.
            old.AccessTokenExpirationUtc = DateTime.UtcNow.AddMinutes(-1);
            configuration.SaveAuthInfo(old);

            Created(configuration).Test.Test();

            var info = configuration.ConfigurationInfo;
            Assert.NotEqual(old.AccessToken, info.LoadExternalCommonData("Info.AccessToken"));
            Assert.NotEqual(old.RefreshToken, info.LoadExternalCommonData("Info.RefreshToken"));
            Assert.True(configuration.GetAuthInfo().AccessTokenExpirationUtc > DateTime.UtcNow.AddMinutes(30));
        }

        [Fact]
        public void TestAndConsistencyCheckNeedAStoredToken()
        {
            var destination = Created(NewConfiguration("Tested"));
            destination.Consistency.CheckConsistency();
            // Without a stored token the check gives the unauthorized message, and Test throws.
            Assert.NotNull(destination.Consistency.SearchMessage(SkyDriveDestinationConsistency.ConsistencyCodeUnauthorizied));
            Assert.Throws<DestinationException>(() => destination.Test.Test());

            destination = Created(SignedIn("Tested"));
            destination.Consistency.CheckConsistency();
            Assert.Empty(destination.Consistency.Messages);
            destination.Test.Test();
            // Test creates the remote folder, since GetFiles would throw for a missing folder, but
            // leaves no file in it.
            Assert.Empty(Directory.GetFiles(_live.Stored("Tested")));
        }

        [Fact]
        public void AFileLargerThanTheFreeSpaceIsRefusedWithTheNoSpaceMessage()
        {
            var destination = Created(SignedIn("Full"));
            var big = new FileInfo(Path.Combine(_dir, "big.zip"));
            // SetLength gives the file Quota + 1 bytes without writing any data.
            using (var stream = big.Create())
                stream.SetLength(LiveApiFixture.Quota + 1);

            // UploadFile wraps the SkyDriveException in a DestinationException, and nothing is
            // stored.
            var error = Assert.Throws<DestinationException>(() => destination.Files.UploadFile(big));
            Assert.IsType<SkyDriveException>(error.InnerException);
            Assert.Contains("not enough space", error.InnerException.Message);
            Assert.False(File.Exists(_live.Stored("Full/big.zip")));
        }

        [Fact]
        public void AnErrorReplyBecomesASkyDriveExceptionWithCodeAndMessage()
        {
            // A file holds the name of the folder to create, so the stand-in refuses the folder.
            File.WriteAllText(_live.Stored("Taken"), "x");
            // Test tries to create the folder "Taken", where a file already exists, so the server
            // replies with an error.
            var destination = Created(SignedIn("Taken"));

            // Here the SkyDriveException comes out of Test unwrapped, and its message starts with
            // the error code followed by ": ".
            var error = Assert.Throws<SkyDriveException>(() => destination.Test.Test());
            Assert.StartsWith("resource_already_exists: ", error.Message);
        }

        [Fact]
        public void ListingsArePagedPastTheFirstPage()
        {
            // 299 folders plus one file make 300 entries, and last.zip sorts after f000 to f298;
            // finding it and counting all 300 shows that no page of the listing is dropped.
            for (var i = 0; i < 299; i++)
            {
                Directory.CreateDirectory(_live.Stored("Many/f" + i.ToString("000")));
            }
            File.WriteAllText(_live.Stored("Many/last.zip"), "x");
            var files = Created(SignedIn("Many")).Files;

            Assert.True(files.IsFileExists("last.zip"));
            Assert.Equal(new[] { "last.zip" }, files.Search(string.Empty, "*.zip").Select(x => x.Name));
            // A null mask lists every entry, folders included.
            Assert.Equal(300, files.Search(string.Empty, null).Length);
        }

        [Fact]
        public void ARefusedRefreshFailsAndKeepsTheStoredToken()
        {
            var configuration = NewConfiguration("Backups");
            // An expired access token with a refresh token the server refuses, so any call that
            // needs a token must refresh first.
            configuration.SaveAuthInfo(new AuthInfo
            {
                AccessToken = "old", RefreshToken = "revoked",
                AccessTokenIssueDateUtc = DateTime.UtcNow.AddHours(-2), AccessTokenExpirationUtc = DateTime.UtcNow.AddHours(-1)
            });

            // The refused refresh surfaces from GetUserInfo as an AuthenticationException that
            // carries the server's invalid_grant error.
            var error = Assert.Throws<AuthenticationException>(() => ((SkyDriveConfigurationInfo)configuration.ConfigurationInfo).GetUserInfo());
            Assert.Contains("invalid_grant", error.Message);
            // The failed refresh leaves the stored refresh token as it was.
            Assert.Equal("revoked", configuration.ConfigurationInfo.LoadExternalCommonData("Info.RefreshToken"));
        }
    }
}
