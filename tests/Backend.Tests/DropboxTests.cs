/*
 * Runs the Dropbox destination's settings dialog, profile page, worker run and self-test against a
 * local folder tree that plays the Dropbox. Each test instance makes its own temporary root with a
 * "dropbox" folder, which holds an account file, and a "source" folder; it points the
 * Dropbox.LocalFolder setting at that Dropbox, and Dispose deletes the root. Helpers build a
 * configuration with a seven-day keep rule, write source files, map a Dropbox path to its place on
 * disk, and sign in by reading the code from the authorization page and exchanging it for a token.
 * The dialog tests run on the shared forms thread and pump messages with Until, while the worker
 * and self-test tests run on the test's own thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using DestinationsExample;
using Net.Tortevik.Destination.CommonControls.Configuration;
using Net.Tortevik.Destination.Core;
using Net.Tortevik.Destination.Dropbox;
using Net.Tortevik.Destination.Dropbox.Business;
using Net.Tortevik.Destination.Dropbox.Controls;
using Net.Tortevik.Destination.Dropbox.Resources;
using Spring.Social.Dropbox.Api;
using Spring.Social.Dropbox.Connect;
using Xunit;

using static Backend.Tests.Dialogs;

namespace Backend.Tests
{
    /// <summary>
    /// The Dropbox jobs against the stand-in (stubs/Spring.Social.Dropbox), whose Dropbox, sign-ins and
    /// account are kept in a temporary folder.
    /// </summary>
    public class DropboxTests : IDisposable
    {
        /// <summary>
        /// A GUID in the folder name gives each test instance its own root, so tests running side
        /// by side never share a Dropbox.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "dropbox-tests-" + Guid.NewGuid().ToString("N"));
        private readonly string _dropbox;

        public DropboxTests()
        {
            // The two lines of account.txt, name first and email second, are what the profile page
            // later shows in its account and email boxes.
            _dropbox = Directory.CreateDirectory(Path.Combine(_root, "dropbox")).FullName;
            Directory.CreateDirectory(Path.Combine(_root, "source"));
            File.WriteAllLines(Path.Combine(_dropbox, "account.txt"), new[] { "Ann Example", "ann@example.org" });
            // Set in the constructor, so it is in place before any test body creates a
            // configuration or a destination.
            TestSettings.Set("Dropbox.LocalFolder", _dropbox);
        }

        public void Dispose()
        {
            // The delete is recursive, so it also removes whatever the tests uploaded under the
            // Dropbox and any files the job description wrote under the root.
            Directory.Delete(_root, true);
        }

        private DropboxDestinationConfiguration Configure(string path)
        {
            // KeepMonths 0 with KeepDays 7 leaves seven days as the only limit: the worker test's
            // file aged ten days goes in cleanup, while a file written during the test stays.
            return new DropboxDestinationConfiguration
            {
                Path = path,
                KeepInfo = new DefaultBackupKeepInfo { KeepMonths = 0, KeepDays = 7 },
                JobDescription = new ExampleJobDescription(Path.Combine(_root, "external"))
            };
        }

        private FileInfo Local(string name, string content)
        {
            var path = Path.Combine(_root, "source", name);
            File.WriteAllText(path, content);
            return new FileInfo(path);
        }

        private string InDropbox(string path)
        {
            // Uploaded files land under "files" in the Dropbox folder, e.g. "Backups/Daily/b.bak"
            // becomes <root>/dropbox/files/Backups/Daily/b.bak.
            return Path.Combine(_dropbox, "files", path);
        }

        /// <summary>
        /// Reads the code from the sign-in page, as the user does.
        /// </summary>
        private static string CodeOnPage(string url)
        {
            // LocalPath turns the URL into a file path, the page is read from disk, and Groups[1]
            // is the first run of word characters inside a bold tag.
            return Regex.Match(File.ReadAllText(new Uri(url).LocalPath), "<b>(\\w+)</b>").Groups[1].Value;
        }

        private static AuthToken SignIn()
        {
            // Builds the authorize URL, reads its code and exchanges it for an access token, the
            // same path the dialog takes; only AccessToken is filled in on the result.
            var provider = new DropboxServiceProvider(AppData.GetAppKey(), AppData.GetAppSecret(), AccessLevel.Full);
            return new AuthToken { AccessToken = provider.ExchangeForAccessToken(CodeOnPage(provider.BuildAuthorizeUrl())) };
        }

        /// <summary>
        /// An OAuth1 token and secret of an older sign-in, as the Dropbox keeps them.
        /// </summary>
        private string OAuth1Token(string secret)
        {
            // The returned name is the file name and the file's text is the secret; the profile
            // test passes the same "secret" it set as the configuration's AccessSecret.
            var folder = Directory.CreateDirectory(Path.Combine(_dropbox, "oauth", "oauth1")).FullName;
            File.WriteAllText(Path.Combine(folder, "oauth1token"), secret);
            return "oauth1token";
        }

        /// <summary>
        /// Overloads the imported Find with a name filter; Single throws when no control or more
        /// than one has the name, so a renamed or duplicated control fails the test here.
        /// </summary>
        private static T Find<T>(Control parent, string name) where T : Control
        {
            return FindAll<T>(parent).Single(x => x.Name == name);
        }

        [Fact]
        public void Settings_dialog_signs_in_with_the_pasted_code_and_shows_the_profile()
        {
            OnDialogThread(() =>
            {
                using (var form = new Form())
                {
                    var control = new ConfigurationControl { Dock = DockStyle.Fill };
                    form.Controls.Add(control);
                    control.Configuration = Configure(string.Empty);
                    form.Show();
                    // Single asserts the dialog shows exactly one authorize control for a
                    // configuration without a token.
                    var authorize = FindAll<AuthorizeControl>(control).Single();
                    Assert.Contains("Destinations Example", Find<TextBox>(authorize, "textBox1").Text);

                    // The prompt is answered while it is shown, as the user pastes the code from the page.
                    var timer = new Timer { Interval = 100 };
                    // Written inside the timer handler and read after the authorize click returns.
                    Control focused = null;
                    // The timer ticks on this thread's message loop, which keeps running while the
                    // authorize click is still inside the prompt, so the handler can answer the
                    // prompt as a user would.
                    timer.Tick += (sender, e) =>
                    {
                        // The prompt is found by its title among the open forms; ticks before it
                        // appears do nothing.
                        var prompt = Application.OpenForms.Cast<Form>().FirstOrDefault(x => x.Text == LocalStrings.AuthorizationPromptTitle);
                        if (prompt == null) return;
                        // Stopped first, so a later tick cannot fill in and accept a second
                        // prompt.
                        timer.Stop();
                        // Read before anything is typed, so it records which control had focus
                        // when the prompt opened.
                        focused = prompt.ActiveControl;
                        // The prompt's only link shows the authorize URL, and the code read from
                        // that page is pasted into the code box.
                        Find<TextBox>(prompt, "codeTextBox").Text = CodeOnPage(FindAll<LinkLabel>(prompt).Single().Text);
                        // Clicking the accept button stands for pressing Enter to confirm.
                        prompt.AcceptButton.PerformClick();
                    };
                    timer.Start();
                    authorize.authorizeButton.PerformClick();
                    timer.Dispose();
                    // A code pasted at once goes into the code box.
                    Assert.Equal("codeTextBox", focused.Name);

                    var profile = FindAll<ProfileControl>(control).Single();
                    // The profile fills in without blocking; Until pumps messages until the
                    // account name appears, for up to 20 seconds.
                    Until(() => Find<TextBox>(profile, "accountTextBox").Text == "Ann Example");
                    Assert.Equal("Ann Example", Find<TextBox>(profile, "accountTextBox").Text);
                    Assert.Equal("ann@example.org", Find<RichTextBox>(profile, "emailTextBox").Text);
                    Find<TextBox>(profile, "folderNameTextBox").Text = "Backups";

                    // OK stores the edits, so the configuration read back carries the folder typed
                    // into the profile page.
                    control.okButton.PerformClick();
                    var saved = (DropboxDestinationConfiguration)control.Configuration;
                    Assert.Equal("Backups", saved.Path);
                    // Test.Test throws a DestinationException on failure, so a token or folder the
                    // dialog saved badly fails the test here.
                    saved.CreateDestination().Test.Test();
                }
            });
        }

        [Fact]
        public void Profile_page_upgrades_an_OAuth1_token_and_a_refused_one_shows_the_error_until_the_next_success()
        {
            OnDialogThread(() =>
            {
                var configuration = Configure(string.Empty);
                // No oauth1 file bears the name "unknown", so the profile load is refused with a
                // 401, as the following asserts show.
                configuration.AccessToken = "unknown";
                configuration.AccessSecret = "secret";
                var destination = (DropboxDestination)configuration.CreateDestination();
                using (var form = new Form())
                {
                    var profile = new ProfileControl();
                    form.Controls.Add(profile);
                    form.Show();
                    // Setting Destination after Show starts the load that ends with the error hint
                    // in the account box.
                    profile.Destination = destination;
                    var account = Find<TextBox>(profile, "accountTextBox");
                    Until(() => account.Text == LocalStrings.ErrorHint);

                    var errorIcon = FindAll<Net.Tortevik.Destination.CommonControls.Components.IconWithTooltip>(profile).Single();
                    Assert.Equal(LocalStrings.ErrorHint, account.Text);
                    Assert.True(errorIcon.Visible);
                    Assert.Equal(configuration.Name, errorIcon.TooltipTitle);
                    Assert.Contains("401", errorIcon.TooltipText);
                    // The same refusal is also kept as a consistency message with the code
                    // "auth:error:local".
                    Assert.Contains("401", destination.Consistency.SearchMessage("auth:error:local").Text);
                    // A refused OAuth1 token yields no OAuth2 token.
                    Assert.Null(configuration.Auth2Token);

                    // Points the token at an oauth1 file whose secret matches, then asks for a new
                    // profile load by hand; the call returns before the load ends, hence Until.
                    configuration.AccessToken = OAuth1Token("secret");
                    profile.UpdateProfileAsync();
                    Until(() => account.Text == "Ann Example");

                    Assert.Equal("Ann Example", account.Text);
                    Assert.Equal("ann@example.org", Find<RichTextBox>(profile, "emailTextBox").Text);
                    Assert.False(errorIcon.Visible);
                    // Success removes the earlier consistency message and hides the icon, and the
                    // upgrade leaves an OAuth2 access token on the configuration.
                    Assert.Null(destination.Consistency.SearchMessage("auth:error:local"));
                    Assert.NotEmpty(configuration.Auth2Token.AccessToken);
                }
            });
        }

        [Fact]
        public void Worker_uploads_files_to_the_folder_then_search_delete_and_cleanup()
        {
            var configuration = Configure("Backups/Daily");
            // The token is set before the destination is created, so the worker run is signed in
            // from the start.
            configuration.Auth2Token = SignIn();
            var destination = configuration.CreateDestination();
            var worker = new DestinationsWorker();
            worker.AddDestination(destination);
            var errors = new List<DestinationException>();

            // The worker gets the three files, a cancel check that always answers false, the error
            // list's Add as its error callback, "data" and null; with one destination the result
            // holds one item.
            var result = worker.Run(new[] { Local("a.zip", "first"), Local("b.bak", "second"), Local("c.zip", "third") }, () => false, errors.Add, "data", null);

            Assert.Empty(errors);
            Assert.Equal(DestinationResult.State.Success, result.Items.Single().Result);
            Assert.Equal("second", File.ReadAllText(InDropbox("Backups/Daily/b.bak")));
            // Search runs in the configured folder, so the empty path and "*.zip" return a.zip and
            // c.zip but not b.bak.
            Assert.Equal(new[] { "a.zip", "c.zip" }, destination.Files.Search(string.Empty, "*.zip").Select(x => x.Name).OrderBy(x => x));

            // The name is relative to Backups/Daily, the configured folder.
            destination.Files.DeleteFile("b.bak");
            Assert.False(File.Exists(InDropbox("Backups/Daily/b.bak")));

            // Ten days is past the seven-day limit, so cleanup removes c.zip and keeps a.zip,
            // written moments earlier.
            File.SetLastWriteTime(InDropbox("Backups/Daily/c.zip"), DateTime.Now.AddDays(-10));
            destination.Files.Cleanup(new ExampleCleanupHandler(), () => false);
            Assert.Equal(new[] { "a.zip" }, Directory.GetFiles(InDropbox("Backups/Daily")).Select(Path.GetFileName));
        }

        [Fact]
        public void Test_fails_on_consistency_until_signed_in_then_uploads_and_deletes_its_file()
        {
            var configuration = Configure("Backups");
            var destination = configuration.CreateDestination();
            // Without a token the self-test stops at the consistency check with code 1000 and the
            // unauthorized message.
            var e = Assert.Throws<DestinationException>(() => destination.Test.Test());
            Assert.Equal(1000, e.Code);
            Assert.Equal(LocalStrings.ConsistencyUnauthorized, e.Message);

            configuration.Auth2Token = SignIn();
            // The destination was made before the token existed; after this event its consistency
            // messages are empty and the self-test passes.
            configuration.RaiseInitializeAuthorization(EventArgs.Empty);
            Assert.Empty(destination.Consistency.Messages);
            destination.Test.Test();
            // The self-test deletes the file it uploaded, leaving the folder empty.
            Assert.Empty(Directory.GetFiles(InDropbox("Backups")));
        }
    }
}
