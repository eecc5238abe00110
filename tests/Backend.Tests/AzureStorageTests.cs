/*
 * Runs the Azure Storage destination against a local Azurite blob service. AzuriteFixture starts
 * Azurite once for the test class, waits until its port accepts connections and sets the endpoint
 * setting. Each test builds an AzureStorageConfiguration, creates a destination from it and drives
 * it through DestinationsWorker, its Files, Test and Consistency members or the settings dialog.
 * It then checks the results in the blob container through a client built with the fixture's own
 * credentials. All files and Azurite's data live under the fixture's Root, which is deleted when
 * the fixture is disposed.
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
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Auth;
using Microsoft.WindowsAzure.Storage.Blob;
using Net.Tortevik.Destination.AzureStorage;
using Net.Tortevik.Destination.CommonControls.Configuration;
using Net.Tortevik.Destination.Core;
using Xunit;

using static Backend.Tests.Dialogs;

namespace Backend.Tests
{
    /// <summary>
    /// Starts Azurite's blob service (installed by .ci/run into .tools) on a free port of 127.0.0.1
    /// and points the AzureStorageBlobEndpoint setting at it.
    /// </summary>
    public class AzuriteFixture : IDisposable
    {
        public const string AccountName = "devstoreaccount1";
        public const string AccessKey = "Eby8djF68fZOymErkQaUDKoiSdiMVHT9EHtVF86pTJU9HHzoVc5UWYiRs5R4dw/L4HSREFDoq/CQRLkqfkJDOg==";
        /// <summary>
        /// A new folder name on each run, so test runs never share data; it holds Azurite's
        /// storage, each test's source files and the job description's folder.
        /// </summary>
        public readonly string Root = Path.Combine(Path.GetTempPath(), "azure-tests-" + Guid.NewGuid().ToString("N"));
        public readonly string Endpoint;
        private readonly Process _azurite;

        public AzuriteFixture()
        {
            // Walks up from the test binaries' folder to the folder holding Backend.slnx, where
            // the .tools folder is found.
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (dir != null && !File.Exists(Path.Combine(dir.FullName, "Backend.slnx")))
                dir = dir.Parent;
            var azurite = Path.Combine(dir.FullName, ".tools", "node_modules", ".bin", "azurite-blob");
            if (!File.Exists(azurite))
                throw new InvalidOperationException("Azurite is missing: npm install --prefix .tools azurite@3.35.0");
            var port = TestSettings.FreePort();
            var location = Directory.CreateDirectory(Path.Combine(Root, "azurite")).FullName;
            _azurite = Process.Start(new ProcessStartInfo(azurite,
                $"--blobHost 127.0.0.1 --blobPort {port} --location {location} --disableTelemetry")
                { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
            // Reading the redirected output keeps Azurite from stalling once the pipe's buffer
            // fills.
            _azurite.OutputDataReceived += (sender, e) => { };
            _azurite.BeginOutputReadLine();
            // Polls the port until Azurite accepts a connection: on failure it sleeps 200 ms and
            // retries, and the 102nd failed attempt (i = 101) rethrows, about 20 seconds in all.
            for (var i = 0; ; i++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", port)) break;
                }
                catch (SocketException)
                {
                    if (i > 100) throw;
                    Thread.Sleep(200);
                }
            }
            // The endpoint ends with the account name, the path form Azurite uses for its blob
            // service.
            Endpoint = $"http://127.0.0.1:{port}/{AccountName}";
            TestSettings.Set("AzureStorageBlobEndpoint", Endpoint);
        }

        /// <summary>
        /// Builds a client with the account key directly against the endpoint, with no queue, table
        /// or file endpoints, so tests can check blobs without going through the destination.
        /// </summary>
        public CloudBlobContainer Container(string name)
        {
            return new CloudStorageAccount(new StorageCredentials(AccountName, AccessKey), new Uri(Endpoint), null, null, null)
                .CreateCloudBlobClient().GetContainerReference(name);
        }

        public void Dispose()
        {
            // Azurite must have exited before Root is deleted, so that none of its files are still
            // in use.
            _azurite.Kill();
            _azurite.WaitForExit();
            Directory.Delete(Root, true);
        }
    }

    /// <summary>
    /// The Azure Storage destination against Azurite.
    /// </summary>
    public class AzureStorageTests : IClassFixture<AzuriteFixture>
    {
        private readonly AzuriteFixture _azurite;
        private readonly string _source;

        public AzureStorageTests(AzuriteFixture azurite)
        {
            _azurite = azurite;
            // xUnit makes a new instance for each test, so each test writes its files into a
            // folder of its own under Root.
            _source = Directory.CreateDirectory(Path.Combine(azurite.Root, Guid.NewGuid().ToString("N"))).FullName;
        }

        private FileInfo Local(string name, int length = 100)
        {
            var path = Path.Combine(_source, name);
            var bytes = new byte[length];
            // Seeding with the length makes the content the same for the same length on every run.
            new Random(length).NextBytes(bytes);
            File.WriteAllBytes(path, bytes);
            return new FileInfo(path);
        }

        private AzureStorageConfiguration Configure(string container, string accessKey = AzuriteFixture.AccessKey)
        {
            return new AzureStorageConfiguration(Guid.NewGuid())
            {
                AccountName = AzuriteFixture.AccountName,
                AccessKey = accessKey,
                ContainerName = container,
                Path = "daily",
                KeepInfo = new DefaultBackupKeepInfo(),
                JobDescription = new ExampleJobDescription(Path.Combine(_azurite.Root, "external")),
            };
        }

        /// <summary>
        /// A "c" and 32 lowercase hex digits: 33 characters, which passes the name checks tested in
        /// Container_name_rules.
        /// </summary>
        private static string NewContainer()
        {
            return "c" + Guid.NewGuid().ToString("N");
        }

        /// <summary>
        /// The cancel check always answers false, and each DestinationException is collected, not
        /// thrown, so an empty list means every file went through.
        /// </summary>
        private static List<DestinationException> Run(IBackupDestination destination, params FileInfo[] files)
        {
            var errors = new List<DestinationException>();
            var worker = new DestinationsWorker { Logger = new DefaultLogger() };
            worker.AddDestination(destination);
            worker.Run(files, () => false, errors.Add, "data", null);
            return errors;
        }

        private static string[] Names(IBackupDestination destination)
        {
            return destination.Files.Search(string.Empty, string.Empty).Select(x => x.Name).OrderBy(x => x).ToArray();
        }

        private static string[] Codes(AzureStorageConfiguration configuration)
        {
            // The codes come back sorted, so tests compare them without relying on the order the
            // checks report them in.
            var consistency = configuration.CreateDestination().Consistency;
            consistency.CheckConsistency();
            return consistency.Messages.Select(x => x.Code).OrderBy(x => x).ToArray();
        }

        [Fact]
        public void Worker_uploads_into_a_new_container_then_search_delete_and_cleanup_work()
        {
            var container = NewContainer();
            var destination = Configure(container).CreateDestination();

            Assert.Empty(Run(destination, Local("a.zip"), Local("b.bak", 300), Local("c.tmp"), Local("d.txt")));

            Assert.True(_azurite.Container(container).GetBlockBlobReference("daily/b.bak").Exists());
            Assert.Equal(new[] { "a.zip", "b.bak", "c.tmp", "d.txt" }, Names(destination));
            destination.Files.DeleteFile("a.zip");
            Assert.Equal(new[] { "b.bak", "c.tmp", "d.txt" }, Names(destination));

            // KeepDays -1 and KeepTemporaryFilesInHours -1 make every backup and temporary file old.
            destination.Configuration.KeepInfo.KeepDays = -1;
            // d.txt survives while b.bak and c.tmp are removed, so Cleanup judged only those two
            // by the keep settings.
            destination.Files.Cleanup(new ExampleCleanupHandler { KeepTemporaryFilesInHours = -1 }, () => false);
            Assert.Equal(new[] { "d.txt" }, Names(destination));
        }

        [Fact]
        public void Test_is_refused_by_the_licence_check_at_level_0_and_consistency_reports_empty_settings()
        {
            var container = NewContainer();
            var configuration = Configure(container);
            var destination = configuration.CreateDestination();

            // The test configuration sets no licence level, so Test throws the licence message
            // before it touches the service, and the container stays uncreated.
            var e = Assert.Throws<DestinationException>(() => destination.Test.Test());
            var licence = ((AzureStorageConsistency)destination.Consistency).InvalidLicenseLevelMessage;
            Assert.Equal(licence.Text, e.Message);
            Assert.Contains("Professional", licence.Text);
            Assert.False(_azurite.Container(container).Exists());

            configuration.AccountName = string.Empty;
            configuration.AccessKey = string.Empty;
            configuration.ContainerName = string.Empty;
            // The four codes are in sorted order to match Codes; the licence code appears here as
            // it does for every configuration these tests build.
            Assert.Equal(new[] { AzureStorageConsistency.ConsistencyCodeAccessKey, AzureStorageConsistency.ConsistencyCodeAccountName,
                AzureStorageConsistency.ConsistencyCodeEmptyContainerName, AzureStorageConsistency.ConsistencyCodeLicenseKey }, Codes(configuration));
        }

        [Fact]
        public void Settings_dialog_shows_and_writes_back_the_settings()
        {
            OnDialogThread(() =>
            {
                var configuration = Configure("backups");
                using (var form = new Form())
                {
                    var host = new ConfigurationControl { Dock = DockStyle.Fill, LicenseLevel = 0 };
                    form.Controls.Add(host);
                    host.Configuration = configuration;
                    form.Show();
                    var checkedOnce = false;
                    host.ConsistencyCheckComplete += (sender, e) => checkedOnce = true;
                    // The control's fields are read only after the first consistency check has
                    // finished, so they hold the values of the configuration.
                    Until(() => checkedOnce);
                    var control = Find<AzureStorageConfigurationControl>(host);
                    var edited = (AzureStorageConfiguration)control.Configuration;
                    var boxes = FindAll<TextBox>(control);
                    // The first four text boxes show account name, access key, container and path,
                    // in that order.
                    Assert.Equal(new[] { AzuriteFixture.AccountName, AzuriteFixture.AccessKey, "backups", "daily" }, boxes.Take(4).Select(x => x.Text));

                    // Save && Close judges the messages of the values written back.
                    boxes[2].Text = string.Empty;
                    // UpdateConfiguration writes the boxes back into the configuration, and the
                    // destination's messages then reflect the written values.
                    control.UpdateConfiguration();
                    Assert.NotNull(control.Destination.Consistency.SearchMessage(AzureStorageConsistency.ConsistencyCodeEmptyContainerName));

                    boxes[2].Text = "other";
                    // Unchecking the box clears UseHttps, which the next assertions confirm.
                    Find<CheckBox>(control).Checked = false;
                    control.UpdateConfiguration();
                    Assert.Null(control.Destination.Consistency.SearchMessage(AzureStorageConsistency.ConsistencyCodeEmptyContainerName));
                    Assert.Equal("other", edited.ContainerName);
                    Assert.False(edited.UseHttps);
                    Assert.Equal("Azure Storage: other: daily", control.Destination.Text);
                    form.Close();
                }
            });
        }

        [Theory]
        [InlineData("ab", AzureStorageConsistency.ConsistencyCodeLengthContainerName)]
        [InlineData("Backups", AzureStorageConsistency.ConsistencyCodeCaseContainerName, AzureStorageConsistency.ConsistencyCodeRuleContainerName)]
        [InlineData("back_ups", AzureStorageConsistency.ConsistencyCodeRuleContainerName)]
        [InlineData("my-backups-01")]
        public void Container_name_rules(string name, params string[] codes)
        {
            // Every expected list carries the licence code, since no configuration here has a
            // licence; a valid name such as my-backups-01 adds nothing else.
            var expected = codes.Concat(new[] { AzureStorageConsistency.ConsistencyCodeLicenseKey }).OrderBy(x => x);
            Assert.Equal(expected, Codes(Configure(name)));
        }

        [Fact]
        public void Wrong_access_key_fails_the_upload()
        {
            // A Base64 key of the right form that is not the account's, so Azurite refuses the
            // signed request with 403, which the destination wraps as the inner exception.
            var destination = Configure(NewContainer(), Convert.ToBase64String(new byte[64])).CreateDestination();

            var e = Assert.Throws<DestinationException>(() => destination.Files.UploadFile(Local("a.zip")));

            Assert.Equal(403, Assert.IsType<StorageException>(e.InnerException).RequestInformation.HttpStatusCode);
        }

        [Fact]
        public void File_larger_than_one_block_is_sent_in_blocks()
        {
            var container = NewContainer();
            // 9 MiB + 17 = 9437201 bytes: two 4 MiB blocks (4194304 each, 8388608 in all) leave
            // 1048593, which is 1 MiB + 17, for a third block.
            var local = Local("big.zip", 9 * 1024 * 1024 + 17);

            Assert.Empty(Run(Configure(container).CreateDestination(), local));

            var blob = _azurite.Container(container).GetBlockBlobReference("daily/big.zip");
            Assert.Equal(new long[] { 4194304, 4194304, 1048593 }, blob.DownloadBlockList().Select(x => x.Length));
            var remote = new byte[local.Length];
            // Comparing the downloaded bytes with the local file shows the blocks were committed
            // in the right order.
            blob.DownloadToByteArray(remote, 0);
            Assert.Equal(File.ReadAllBytes(local.FullName), remote);
        }
    }
}
