/*
 * Exercises the Google Drive destination end to end against a drive kept as files under a
 * temporary folder, one per test instance. The constructor creates the local folder and points the
 * GoogleDrive.LocalFolder setting at the drive folder before any configuration is built, and
 * Dispose removes the whole tree. A test builds a configuration with Configure, authorizes it with
 * SignIn, and then uploads through Upload, which runs DestinationsWorker and adds every log
 * message to _log. DriveTitles reads the drive's XML metadata files directly, so assertions can
 * check what really reached the drive without going through the destination's own Search.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Com.Tortevik.Destination.GoogleDrive;
using DestinationsExample;
using Net.Tortevik.Destination.CommonControls.Configuration;
using Net.Tortevik.Destination.Core;
using Xunit;

using static Backend.Tests.Dialogs;

namespace Backend.Tests
{
    /// <summary>
    /// Google Drive through the stand-in of stubs/Google.Apis, its drive kept in a temporary folder
    /// that the GoogleDrive.LocalFolder setting names.
    /// </summary>
    public class GoogleDriveTests : IDisposable
    {
        /// <summary>
        /// A new GUID per instance keeps the local files, drive and external data of separate tests
        /// apart.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "gdrive-tests-" + Guid.NewGuid().ToString("N"));
        private readonly ExampleJobDescription _job;
        /// <summary>
        /// Messages from every Upload in a test add up here; the chunk test keeps only the lines
        /// containing "Posted".
        /// </summary>
        private readonly List<string> _log = new List<string>();

        public GoogleDriveTests()
        {
            Directory.CreateDirectory(Path.Combine(_root, "local"));
            // Set in the constructor, before Configure is called, so every destination of this
            // instance reads and writes this instance's drive folder.
            TestSettings.Set("GoogleDrive.LocalFolder", Path.Combine(_root, "drive"));
            _job = new ExampleJobDescription(Path.Combine(_root, "external"));
        }

        public void Dispose()
        {
            // A recursive delete removes the local, drive and external folders together.
            Directory.Delete(_root, true);
        }

        /// <summary>
        /// Stored tokens are shared through the id:
        /// A_path_with_several_missing_folders_is_created_once signs in once and then uploads with
        /// new configurations that reuse that id and change only Path.
        /// </summary>
        private GoogleDriveDestinationConfiguration Configure(string path, Guid? id = null)
        {
            return new GoogleDriveDestinationConfiguration(id ?? Guid.NewGuid())
                { KeepInfo = new DefaultBackupKeepInfo(), JobDescription = _job, Path = path };
        }

        /// <summary>
        /// Signs in as the user would: the code shown on the stand-in's sign-in page is pasted.
        /// </summary>
        private static void SignIn(IDestinationConfiguration configuration, string code = null)
        {
            // The destination works out its first text in the background: the user signs in after it.
            var destination = Created(configuration);
            // The cast reaches OnInitializeAuthorization, which is declared on the Google Drive
            // connection type.
            var connection = (GoogleDriveDestinationConnection)destination.Connection;
            connection.OnInitializeAuthorization += (sender, e) =>
                {
                    // AuthUri is a local file path here; the page text inside the element with id
                    // "code" is pasted unless a code was passed in, which lets a test submit a
                    // code that is refused.
                    var page = File.ReadAllText(e.AuthUri.LocalPath);
                    e.Result = e.Client.ProcessUserAuthorization(code ?? Regex.Match(page, "id=\"code\">([^<]+)<").Groups[1].Value, e.State);
                };
            // The handler must be attached before this call, because this call raises the event; a
            // refused code comes back out of this call as an InvalidOperationException.
            connection.CreateAuthorization();
            // The account is then fetched in the background, which refreshes the stored token.
            Until(() => !destination.IsBusy);
        }

        /// <summary>
        /// Seeding Random with the length makes equal lengths give equal bytes, so each run uploads
        /// the same content.
        /// </summary>
        private FileInfo LocalFile(string name, int length)
        {
            var file = new FileInfo(Path.Combine(_root, "local", name));
            var bytes = new byte[length];
            new Random(length).NextBytes(bytes);
            File.WriteAllBytes(file.FullName, bytes);
            return file;
        }

        /// <summary>
        /// Uploads with DestinationsWorker as the program does; returns the errors it reported.
        /// </summary>
        private List<DestinationException> Upload(IBackupDestination destination, params FileInfo[] files)
        {
            var logger = new DefaultLogger();
            logger.OnLog += (sender, e) => _log.Add(e.Record.Message);
            var worker = new DestinationsWorker { JobDescription = _job, Logger = logger };
            worker.AddDestination(destination);
            var errors = new List<DestinationException>();
            // The cancel callback always returns false, and errors are collected through
            // errors.Add instead of stopping the run, so one call reports every failure.
            worker.Run(files, () => false, errors.Add, "test", null);
            return errors;
        }

        /// <summary>
        /// Each item in drive/files has an XML file; an exact &lt;Title&gt; match finds folders as
        /// well as files, and the metadata paths are returned so a test can edit them.
        /// </summary>
        private string[] DriveTitles(string title)
        {
            return Directory.GetFiles(Path.Combine(_root, "drive", "files"), "*.xml")
                .Where(x => File.ReadAllText(x).Contains("<Title>" + title + "</Title>")).ToArray();
        }

        [Fact]
        public void Sign_in_saves_the_token_and_shows_the_account()
        {
            var configuration = Configure("Backups");
            var destination = Created(configuration);
            // Before SignIn the fresh configuration is not authorized.
            Assert.False(((GoogleDriveConfigurationInfo)configuration.ConfigurationInfo).IsAuthorized());

            SignIn(configuration);

            Assert.NotEmpty(configuration.ConfigurationInfo.LoadExternalCommonData("Info.AccessToken", string.Empty));
            Assert.NotEmpty(configuration.ConfigurationInfo.LoadExternalCommonData("Info.RefreshToken", string.Empty));
            // Polled because the account and the text showing it are filled in in the background.
            Until(() => destination.Text == Environment.UserName + ": Backups");
        }

        [Fact]
        public void Worker_uploads_in_chunks_then_search_cleanup_and_delete_work()
        {
            var configuration = Configure("Backups");
            // With multiplier 1 the log shows 262144-byte chunks: 600000 bytes are posted at
            // 262144 (43%, from 43.69 cut down), 524288 (87%) and 600000 (100%), while the
            // 1000-byte file goes in one post.
            configuration.ChunkSizeMultiplier = 1;
            configuration.TraceLog = true;
            // Seven kept days: old.zip is later dated ten days back, so cleanup removes it, while
            // new.bak stays.
            configuration.KeepInfo.KeepDays = 7;
            SignIn(configuration);
            var destination = configuration.CreateDestination();

            Assert.Empty(Upload(destination, LocalFile("old.zip", 600000), LocalFile("new.bak", 1000)));
            Assert.Equal(new[] { "Google Drive \tPosted 43% (262144 bytes)", "Google Drive \tPosted 87% (524288 bytes)",
                "Google Drive \tPosted 100% (600000 bytes)", "Google Drive \tPosted 100% (1000 bytes)" }, _log.Where(x => x.Contains("Posted")));
            Assert.Equal(new[] { "old.zip" }, destination.Files.Search(string.Empty, "*.zip").Select(x => x.Name));

            // Ten days pass for old.zip.
            var old = DriveTitles("old.zip").Single();
            // The metadata's ModifiedDate is rewritten in place, in UTC with literal milliseconds
            // and Z, so that cleanup sees a ten-day-old file.
            File.WriteAllText(old, Regex.Replace(File.ReadAllText(old), "<ModifiedDate>.*</ModifiedDate>",
                "<ModifiedDate>" + DateTime.UtcNow.AddDays(-10).ToString("yyyy-MM-dd'T'HH:mm:ss'.000Z'") + "</ModifiedDate>"));
            destination.Files.Cleanup(new ExampleCleanupHandler(), () => false);
            Assert.Equal(new[] { "new.bak" }, destination.Files.Search(string.Empty, string.Empty).Select(x => x.Name));

            destination.Files.DeleteFile("new.bak");
            Assert.Empty(destination.Files.Search(string.Empty, string.Empty));
        }

        [Fact]
        public void An_expired_stored_token_is_refreshed_then_used()
        {
            var configuration = Configure("Backups");
            SignIn(configuration);
            var info = configuration.ConfigurationInfo;
            // An expiry in the past makes the upload refresh the token first; the assertions then
            // find a different token and an expiry after now.
            info.SaveExternalCommonData("Info.AccessToken", "0badc0de");
            info.SaveExternalCommonData("Info.AccessTokenIssueDateUtc", "2020-01-01T10:00:00");
            info.SaveExternalCommonData("Info.AccessTokenExpirationUtc", "2020-01-01T11:00:00");

            Assert.Empty(Upload(configuration.CreateDestination(), LocalFile("a.bak", 100)));
            Assert.NotEqual("0badc0de", info.LoadExternalCommonData("Info.AccessToken", string.Empty));
            Assert.True(DateTime.Parse(info.LoadExternalCommonData("Info.AccessTokenExpirationUtc", string.Empty)) > DateTime.UtcNow);
        }

        [Fact]
        public void Test_and_consistency_report_unauthorized_then_the_licence()
        {
            var configuration = Configure("Backups");
            var destination = configuration.CreateDestination();
            // Without a token the check gives an unauthorized error.
            destination.Consistency.CheckConsistency();
            Assert.Contains(destination.Consistency.Messages, x => x.Code == GoogleDriveDestinationConsistency.ConsistencyCodeUnauthorizied && x.Type == ConsistencyType.Error);

            SignIn(configuration);
            destination.Consistency.CheckConsistency();
            // The example runs at licence level 0: Google Drive wants level 1.
            var licence = ((GoogleDriveDestinationConsistency)destination.Consistency).InvalidLicenseLevelMessage;
            // After sign-in the licence message is the only one left, and Test throws with the
            // same text.
            Assert.Equal(new[] { licence }, destination.Consistency.Messages);
            var exception = Assert.Throws<DestinationException>(() => destination.Test.Test());
            Assert.Equal(licence.Text, exception.Message);
        }

        [Fact]
        public void Split_archives_setting_of_the_dialog_refuses_a_larger_file()
        {
            var configuration = Configure("Backups");
            SignIn(configuration);
            IDestinationConfiguration edited = null;
            OnDialogThread(() =>
            {
                using (var form = new Form())
                {
                    // LicenseLevel 0 matches the level the example runs at.
                    var host = new ConfigurationControl { Dock = DockStyle.Fill, LicenseLevel = 0 };
                    form.Controls.Add(host);
                    host.Configuration = configuration;
                    form.Show();
                    var control = Find<GoogleDriveConfigurationControl>(host);
                    // Setting this box to 1 and applying it with UpdateConfiguration gives a
                    // configuration that refuses the 1100000-byte file below with code 1004.
                    Find<Net.Tortevik.Destination.CommonControls.Components.SpecialNumericUpDown>(control).Value = 1;
                    control.UpdateConfiguration();
                    // Kept in a local so the edited configuration can be used after the dialog
                    // thread has finished.
                    edited = control.Configuration;
                    form.Close();
                }
            });

            var errors = Upload(edited.CreateDestination(), LocalFile("big.zip", 1100000));
            Assert.Equal(1004, errors.Single().Code);
            // The refused file leaves no title on the drive.
            Assert.Empty(DriveTitles("big.zip"));
        }

        [Fact]
        public void A_path_with_several_missing_folders_is_created_once()
        {
            var id = Guid.NewGuid();
            var configuration = Configure("Backups", id);
            SignIn(configuration);
            Assert.Empty(Upload(configuration.CreateDestination(), LocalFile("a.bak", 100)));

            // The path mixes '/' and '\' and holds an apostrophe; both separators split folders,
            // since the later search by "Backups/O'Brien/Daily" finds the files.
            Assert.Empty(Upload(Configure("Backups/O'Brien\\Daily", id).CreateDestination(), LocalFile("b.bak", 100)));
            Assert.Empty(Upload(Configure("Backups/O'Brien\\Daily", id).CreateDestination(), LocalFile("c.bak", 100)));

            // Two uploads to the same path must still leave one folder of each name.
            Assert.Single(DriveTitles("Backups"));
            Assert.Single(DriveTitles("O'Brien"));
            Assert.Single(DriveTitles("Daily"));
            // An empty Path makes the root the base, so Search takes full folder paths.
            var root = Configure(string.Empty, id).CreateDestination().Files;
            Assert.Equal(new[] { "b.bak", "c.bak" }, root.Search("Backups/O'Brien/Daily", string.Empty).Select(x => x.Name).OrderBy(x => x));
            Assert.Equal(new[] { "a.bak" }, root.Search("Backups", string.Empty).Select(x => x.Name));
        }

        [Fact]
        public void A_query_matching_nothing_finds_nothing()
        {
            var configuration = Configure("Backups");
            SignIn(configuration);
            var destination = configuration.CreateDestination();
            Assert.Empty(Upload(destination, LocalFile("a.bak", 100)));

            var files = destination.Files;
            // Queries that match nothing give empty results and false rather than throwing, and
            // deleting a missing file leaves a.bak in place.
            Assert.Empty(files.Search(string.Empty, "*.zip"));
            Assert.Empty(files.Search("Missing", string.Empty));
            Assert.False(files.IsFileExists("b.bak"));
            Assert.False(files.IsFileExists("Missing/a.bak"));
            Assert.False(files.IsFolderExists("Missing/Deeper"));
            files.DeleteFile("b.bak");
            Assert.Equal(new[] { "a.bak" }, files.Search(string.Empty, string.Empty).Select(x => x.Name));
        }

        [Fact]
        public void A_refused_code_or_token_fails_without_retrying()
        {
            var configuration = Configure("Backups");
            Assert.Throws<InvalidOperationException>(() => SignIn(configuration, "0badc0de"));
            // A refused code leaves the configuration unauthorized.
            Assert.False(((GoogleDriveConfigurationInfo)configuration.ConfigurationInfo).IsAuthorized());

            SignIn(configuration);
            // A refresh token the server does not know makes the upload fail.
            configuration.ConfigurationInfo.SaveExternalCommonData("Info.RefreshToken", "0badc0de");
            var started = DateTime.UtcNow;
            var error = Upload(configuration.CreateDestination(), LocalFile("a.bak", 100)).Single();
            Assert.Equal(6001, error.Code);
            Assert.Contains("refresh token is unknown", error.InnerException.Message);
            // Ending within five seconds shows the failure is reported without waiting to retry.
            Assert.True(DateTime.UtcNow - started < TimeSpan.FromSeconds(5));
            Assert.Empty(DriveTitles("a.bak"));
        }
    }
}
