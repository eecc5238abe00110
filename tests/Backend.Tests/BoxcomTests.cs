/*
 * Tests the Boxcom destination against a local HTTP server that speaks the Box API, with one
 * server shared by all tests in the class. BoxApiFixture starts that server on a free loopback
 * port and points the Boxcom.* settings at it before any test instance exists. It also hands out
 * authorization codes that it cuts out of the server's authorize page. SignedIn trades such a code
 * at the token endpoint and saves the reply into a new configuration. Tests then drive
 * destinations, workers and the settings control, and check the server's files folder directly
 * through Stored.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Authentication;
using System.Text;
using System.Windows.Forms;
using BoxApi;
using DestinationsExample;
using Net.Tortevik.Destination.Boxcom;
using Net.Tortevik.Destination.Boxcom.Business;
using Net.Tortevik.Destination.Boxcom.Controls;
using Net.Tortevik.Destination.Core;
using Newtonsoft.Json.Linq;
using Xunit;

using static Backend.Tests.Dialogs;

namespace Backend.Tests
{
    /// <summary>
    /// Starts the Box API stand-in (stubs/BoxApi) on a free port of 127.0.0.1 and points the
    /// Boxcom.* settings at it.
    /// </summary>
    public class BoxApiFixture : IDisposable
    {
        /// <summary>
        /// Root of this fixture's temporary tree; the GUID in "N" form is 32 hex digits with no
        /// dashes. The server keeps its data under Root/server, and one test looks into
        /// Root/server/trash.
        /// </summary>
        public readonly string Root = Path.Combine(Path.GetTempPath(), "box-tests-" + Guid.NewGuid().ToString("N"));
        public readonly string BaseUri;
        public readonly BoxApiServer Server;

        public BoxApiFixture()
        {
            // This one port is shared by the server and every settings URI below, so they all
            // agree.
            var port = TestSettings.FreePort();
            Server = new BoxApiServer(port, Path.Combine(Root, "server"));
            Server.Start();
            BaseUri = "http://127.0.0.1:" + port;
            // The URIs use two prefixes: /2.0 and /oauth2/token sit at the root, while uploads and
            // the authorize page sit under /api. They are set in the constructor, so they apply to
            // every configuration the test class creates afterwards.
            TestSettings.Set("Boxcom.ApiUri", BaseUri + "/2.0");
            TestSettings.Set("Boxcom.UploadUri", BaseUri + "/api/2.0");
            TestSettings.Set("Boxcom.TokenUri", BaseUri + "/oauth2/token");
            TestSettings.Set("Boxcom.AuthorizeUri", BaseUri + "/api/oauth2/authorize");
        }

        /// <summary>A code from the stand-in's authorize page, as the user would copy it.</summary>
        public string GetCode()
        {
            using (var client = new WebClient())
            {
                // Fetches the authorize page with the same query a sign-in opens. The code is cut
                // out of the returned HTML, and no redirect is followed.
                var page = client.DownloadString(BaseUri + "/api/oauth2/authorize?response_type=code&client_id=YOUR_BOX_CLIENT_ID");
                // Adding 10 skips the ten-character marker id="code"> so that start lands on the
                // first character of the code, which runs up to the next '<'. Example: in <p
                // id="code">abc</p> the result is abc.
                var start = page.IndexOf("id=\"code\">", StringComparison.Ordinal) + 10;
                return page.Substring(start, page.IndexOf('<', start) - start);
            }
        }

        public void Dispose()
        {
            Server.Dispose();
            // Only IOException is caught, so a leftover folder in the temp directory does not fail
            // teardown after the server is disposed.
            try { Directory.Delete(Root, true); } catch (IOException) { }
        }
    }

    /// <summary>
    /// xUnit creates a new instance per test, so each test has its own _dir for local files and the
    /// job's external data. The server and its stored files are shared, so tests that upload or
    /// seed files each use their own remote folder.
    /// </summary>
    public class BoxcomTests : IClassFixture<BoxApiFixture>, IDisposable
    {
        private readonly BoxApiFixture _box;
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "box-test-" + Guid.NewGuid().ToString("N"));

        public BoxcomTests(BoxApiFixture box)
        {
            _box = box;
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            try { Directory.Delete(_dir, true); } catch (IOException) { }
        }

        /// <summary>
        /// Builds a configuration that has no token yet: a new GUID identity, external data kept
        /// under _dir/external, default keep rules and the given remote path.
        /// TestAndConsistencyCheckNeedAStoredToken relies on the missing token.
        /// </summary>
        private BoxcomDestinationConfiguration NewConfiguration(string path)
        {
            return new BoxcomDestinationConfiguration(Guid.NewGuid())
            {
                JobDescription = new ExampleJobDescription(Path.Combine(_dir, "external")),
                KeepInfo = new DefaultBackupKeepInfo(),
                Path = path
            };
        }

        /// <summary>Trades a code for tokens as the sign-in does and stores them.</summary>
        private BoxcomDestinationConfiguration SignedIn(string path)
        {
            var configuration = NewConfiguration(path);
            using (var client = new WebClient())
            {
                // Posts the authorization_code grant with a freshly cut code straight to the token
                // endpoint. This is the exchange the settings control performs, so tests get a
                // signed-in configuration without opening a dialog.
                var reply = client.UploadValues(_box.BaseUri + "/oauth2/token", new NameValueCollection
                {
                    { "grant_type", "authorization_code" }, { "code", _box.GetCode() },
                    { "client_id", "YOUR_BOX_CLIENT_ID" }, { "client_secret", "YOUR_BOX_CLIENT_SECRET" }
                });
                // The reply is decoded as UTF-8 JSON and saved. Later reads such as
                // LoadExternalCommonData("Info.AccessToken") find the tokens in the
                // configuration's external data.
                configuration.SaveAuthToken(JObject.Parse(Encoding.UTF8.GetString(reply)));
            }
            return configuration;
        }

        private FileInfo LocalFile(string name, string text)
        {
            var path = Path.Combine(_dir, name);
            File.WriteAllText(path, text);
            return new FileInfo(path);
        }

        /// <summary>
        /// Maps a remote path to the file the server keeps for it, so assertions read the server's
        /// storage directly instead of going through the API.
        /// </summary>
        private string Stored(string path)
        {
            return Path.Combine(_box.Server.FilesFolder, path);
        }

        [Fact]
        public void SignInFromTheSettingsViewSavesTheTokenAndShowsTheAccount()
        {
            OnDialogThread(() =>
            {
                var configuration = NewConfiguration("Backups");
                using (var form = new Form())
                {
                    var control = new BoxcomConfigurationControl { Configuration = configuration, Dock = DockStyle.Fill };
                    form.Controls.Add(control);
                    form.Show();
                    // The assertions below use the configuration that the control reports after
                    // assignment, not the local variable.
                    var edited = (BoxcomDestinationConfiguration)control.Configuration;
                    // Fetched before the link is clicked: once the modal prompt opens, this thread
                    // only pumps its message loop, and the timer callback uses this captured
                    // value.
                    var code = _box.GetCode();
                    // The prompt is modal: a timer on this thread pastes the code into it and confirms.
                    var timer = new System.Windows.Forms.Timer { Interval = 100 };
                    timer.Tick += (sender, e) =>
                    {
                        // Ticks that run before the prompt exists return early, so the timer keeps
                        // polling every 100 ms. Stopping the timer before filling the prompt keeps
                        // a later tick from clicking OK again.
                        var prompt = Application.OpenForms.Cast<Form>().FirstOrDefault(x => x.Name == "BoxAuthorizationForm");
                        if (prompt == null) return;
                        timer.Stop();
                        prompt.Controls.Find("codeTextBox", true)[0].Text = code;
                        ((Button)prompt.Controls.Find("okButton", true)[0]).PerformClick();
                    };
                    timer.Start();
                    var link = (LinkLabel)control.Controls.Find("authorizationLinkLabel", true)[0];
                    // OnLinkClicked is protected, so it is invoked through reflection with the
                    // label's first link. This raises LinkClicked as a user's click would.
                    typeof(LinkLabel).GetMethod("OnLinkClicked", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                        .Invoke(link, new object[] { new LinkLabelLinkClickedEventArgs(link.Links[0]) });

                    var userLabel = control.Controls.Find("userLabel", true)[0];
                    // Waiting for the account name to appear on the label also waits for the
                    // sign-in to finish before the token assertions run.
                    Until(() => userLabel.Text == "Stand-in User");
                    Assert.True(((BoxcomConfigurationInfo)edited.ConfigurationInfo).IsAuthorized());
                    Assert.NotNull(edited.GetAuthToken());
                }
            });
        }

        [Fact]
        public void WorkerUploadsOverwritesAndVerifiesThenSearchDeleteAndCleanup()
        {
            var configuration = SignedIn("Backups/Daily");
            // A 30-day limit makes the file backdated by 40 days below eligible for cleanup, while
            // a.zip, written today, stays.
            configuration.KeepInfo.KeepDays = 30;
            var destination = Created(configuration);
            var worker = new DestinationsWorker { JobDescription = configuration.JobDescription, Logger = new DefaultLogger() };
            worker.AddDestination(destination);
            var errors = 0;
            var files = new[] { LocalFile("a.zip", "first"), LocalFile("b.bak", "second"), LocalFile("c.zip", "third") };
            // The cancel callback always returns false, and each reported error increments errors.
            // Every item in the result must then report Success.
            var result = worker.Run(files, () => false, e => errors++, "backup", null);
            Assert.Equal(0, errors);
            Assert.All(result.Items, x => Assert.Equal(DestinationResult.State.Success, x.Result));
            Assert.Equal("second", File.ReadAllText(Stored("Backups/Daily/b.bak")));

            // The same name again replaces the content of the stored file.
            worker.Run(new[] { LocalFile("a.zip", "first, longer") }, () => false, e => errors++, "backup", null);
            Assert.Equal(0, errors);
            Assert.Equal("first, longer", File.ReadAllText(Stored("Backups/Daily/a.zip")));

            // An empty folder plus the *.zip pattern lists only the zip names. Ordering makes the
            // check independent of the server's listing order.
            Assert.Equal(new[] { "a.zip", "c.zip" }, destination.Files.Search(string.Empty, "*.zip").Select(x => x.Name).OrderBy(x => x));
            destination.Files.DeleteFile("c.zip");
            Assert.False(File.Exists(Stored("Backups/Daily/c.zip")));
            // The trash folder stays empty, so DeleteFile removes the item outright instead of
            // leaving a copy in trash.
            Assert.Empty(Directory.GetFiles(Path.Combine(_box.Root, "server", "trash")));

            // Backdating the server's copy by 40 days puts it past KeepDays of 30, so cleanup
            // deletes it.
            File.SetLastWriteTimeUtc(Stored("Backups/Daily/b.bak"), DateTime.UtcNow.AddDays(-40));
            destination.Files.Cleanup(new ExampleCleanupHandler(), () => false);
            Assert.False(File.Exists(Stored("Backups/Daily/b.bak")));
            Assert.True(File.Exists(Stored("Backups/Daily/a.zip")));
        }

        [Fact]
        public void AnExpiredTokenIsRefreshedAndSavedBeforeUse()
        {
            var configuration = SignedIn(string.Empty);
            var old = configuration.GetAuthToken();
            // The access token is saved as expired one minute ago, so the next use must go through
            // the refresh grant.
            old.AccessTokenExpirationUtc = DateTime.UtcNow.AddMinutes(-1);
            configuration.SaveAuthToken(old);

            Created(configuration).Test.Test();

            var info = configuration.ConfigurationInfo;
            // Both tokens must change in external data, so the refresh reply replaces the refresh
            // token as well and is saved. The new expiry must lie more than 30 minutes ahead.
            Assert.NotEqual(old.AccessToken, info.LoadExternalCommonData("Info.AccessToken"));
            Assert.NotEqual(old.RefreshToken, info.LoadExternalCommonData("Info.RefreshToken"));
            Assert.True(configuration.GetAuthToken().AccessTokenExpirationUtc > DateTime.UtcNow.AddMinutes(30));
        }

        [Fact]
        public void TestAndConsistencyCheckNeedAStoredToken()
        {
            var configuration = NewConfiguration("Tested");
            var destination = Created(configuration);
            destination.Consistency.CheckConsistency();
            // Without a stored token, the consistency check reports the unauthorized code and Test
            // throws a DestinationException.
            Assert.NotNull(destination.Consistency.SearchMessage(BoxcomDestinationConsistency.ConsistencyCodeUnauthorizied));
            Assert.Throws<DestinationException>(() => destination.Test.Test());

            var signedIn = SignedIn("Tested");
            destination = Created(signedIn);
            destination.Consistency.CheckConsistency();
            Assert.Empty(destination.Consistency.Messages);
            destination.Test.Test();
            // The test's work leaves no files in its remote folder.
            Assert.Empty(Directory.GetFiles(Stored("Tested")));
        }

        [Fact]
        public void AnOpenConnectionKeepsTheTokenItReadWhenOpened()
        {
            var configuration = SignedIn("Kept");
            var destination = Created(configuration);
            // Activating the connection makes it read the token now. The job's external data is
            // then wiped, so the upload below succeeds only if the open connection uses the token
            // it read when it was activated.
            destination.Connection.IsActive = true;
            ((ExampleJobDescription)configuration.JobDescription).RemoveExternalData();

            destination.Files.UploadFile(LocalFile("a.zip", "kept"));

            Assert.Equal("kept", File.ReadAllText(Stored("Kept/a.zip")));
        }

        [Fact]
        public void DatesAreReadWithTheirOffsetWhateverTheCulture()
        {
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            // A non-invariant culture is set so that the result must not depend on it. The old
            // culture is restored in finally for later code on this thread.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-GB");
            try
            {
                var date = JObject.Parse("{\"modified_at\": \"2013-01-02T10:00:00-08:00\"}").GetDateTimeValue("modified_at");

                // The -08:00 offset is honoured: 10:00 at -08:00 is 18:00 UTC, which then becomes
                // local time, e.g. 19:00 on a UTC+1 machine.
                Assert.Equal(new DateTimeOffset(2013, 1, 2, 10, 0, 0, TimeSpan.FromHours(-8)).LocalDateTime, date);
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void TheTextShowsUserAndPathAndFollowsThePath()
        {
            var configuration = SignedIn("Backups");
            var destination = configuration.CreateDestination();
            // Text joins the account name and the configured path. Changing Path alone updates it,
            // so the destination reads the configuration live.
            Until(() => destination.Text == "Stand-in User: Backups");
            configuration.Path = "Other";
            Until(() => destination.Text == "Stand-in User: Other");
        }

        [Fact]
        public void AServerErrorReplyBecomesABoxException()
        {
            // A file holds the name of the folder to create, so the stand-in answers 409.
            File.WriteAllText(Stored("Taken"), "x");
            var destination = Created(SignedIn("Taken"));

            // The server's error reply surfaces as BoxException carrying the HTTP status 409 and
            // the error code item_name_in_use.
            var error = Assert.Throws<BoxException>(() => destination.Test.Test());
            Assert.Equal(409, error.Status);
            Assert.Equal("item_name_in_use", error.Code);
        }

        [Fact]
        public void ARefusedRefreshFailsAndKeepsTheStoredToken()
        {
            var configuration = NewConfiguration("Backups");
            // The token expired an hour ago, so GetUserInfo must refresh it first, and the server
            // refuses the refresh token with invalid_grant.
            configuration.SaveAuthToken(new AuthToken
            {
                AccessToken = "old", RefreshToken = "revoked",
                AccessTokenIssueDateUtc = DateTime.UtcNow.AddHours(-2), AccessTokenExpirationUtc = DateTime.UtcNow.AddHours(-1)
            });

            var error = Assert.Throws<AuthenticationException>(() => ((BoxcomConfigurationInfo)configuration.ConfigurationInfo).GetUserInfo());
            Assert.Contains("invalid_grant", error.Message);
            // After the failed refresh, the stored refresh token is unchanged.
            Assert.Equal("revoked", configuration.ConfigurationInfo.LoadExternalCommonData("Info.RefreshToken"));
        }

        [Fact]
        public void ListingsArePagedPastTheFirstPage()
        {
            // 205 folders plus one file give enough entries that last.zip lies past the first page
            // of the listing. It is found only if the client requests the further pages.
            for (var i = 0; i < 205; i++)
            {
                Directory.CreateDirectory(Stored("Many/f" + i.ToString("000")));
            }
            File.WriteAllText(Stored("Many/last.zip"), "x");
            var files = Created(SignedIn("Many")).Files;

            Assert.True(files.IsFileExists("last.zip"));
            Assert.Equal(new[] { "last.zip" }, files.Search(string.Empty, "*.zip").Select(x => x.Name));
            // A null pattern lists every entry, folders included: 205 + 1 = 206.
            Assert.Equal(206, files.Search(string.Empty, null).Length);
        }
    }
}
