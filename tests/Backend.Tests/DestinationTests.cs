/*
 * Tests the core destination machinery through the Folder destination, using a temporary tree per
 * test. In that tree, source holds the local files, target is the destination and external holds
 * the job's external data. Run wires a DestinationsWorker to a logger whose messages collect in
 * _log, so tests can check both results and log lines. Nested subclasses inject behaviour:
 * FaultyFolderDestination swaps in file handling that fails on demand, and
 * LimitedFolderConfiguration caps the file size. The Scripted classes replace the destination's
 * test and consistency check with delegates carried on the configuration.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using DestinationsExample;
using Net.Tortevik.Destination.CommonControls.Configuration;
using Net.Tortevik.Destination.Core;
using Net.Tortevik.Destination.Folder;
using Net.Tortevik.Destination.Resources;
using Net.Tortevik.Destination.Settings.Defaults;
using Net.Tortevik.Destination.Utils;
using Xunit;

using static Backend.Tests.Dialogs;

namespace Backend.Tests
{
    /// <summary>
    /// Core and the Folder destination, on temporary folders.
    /// </summary>
    public class DestinationTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance per test, so each test gets its own root, and Dispose
        /// deletes the whole tree.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "backend-tests-" + Guid.NewGuid().ToString("N"));
        private readonly string _source;
        private readonly string _target;
        private readonly List<string> _log = new List<string>();

        public DestinationTests()
        {
            _source = Directory.CreateDirectory(Path.Combine(_root, "source")).FullName;
            _target = Directory.CreateDirectory(Path.Combine(_root, "target")).FullName;
        }

        public void Dispose()
        {
            Directory.Delete(_root, true);
        }

        private FileInfo Local(string name, string content = "backup data")
        {
            var path = Path.Combine(_source, name);
            File.WriteAllText(path, content);
            return new FileInfo(path);
        }

        /// <summary>
        /// Generic so that the caller keeps its subclass type, such as ScriptedConfiguration, for
        /// further setup. Keep rules are 0 months and 7 days, which the cleanup test relies on: the
        /// 10-day-old zip goes and the 1-day-old one stays.
        /// </summary>
        private T Configure<T>(T configuration, string path) where T : FolderDestinationConfiguration
        {
            configuration.Path = path;
            configuration.KeepInfo = new DefaultBackupKeepInfo { KeepMonths = 0, KeepDays = 7 };
            configuration.JobDescription = new ExampleJobDescription(Path.Combine(_root, "external"));
            return configuration;
        }

        /// <summary>
        /// Cancellation always returns false, and errors.Add is the error callback, so errors
        /// collect in the caller's list. The logger forwards each record's message into _log.
        /// </summary>
        private DestinationsWorkerResult Run(IBackupDestination destination, List<DestinationException> errors, params FileInfo[] files)
        {
            var logger = new DefaultLogger();
            logger.OnLog += (sender, e) => _log.Add(e.Record.Message);
            var worker = new DestinationsWorker { Logger = logger };
            worker.AddDestination(destination);
            return worker.Run(files, () => false, errors.Add, "data", null);
        }

        [Fact]
        public void Worker_uploads_files_and_skips_a_file_already_at_the_destination()
        {
            var errors = new List<DestinationException>();
            var destination = Configure(new FolderDestinationConfiguration(), _target).CreateDestination();
            // c.zip is already in the target and is passed as its own source, so the worker must
            // detect it and log FileIsOnTheDestination for it.
            var inTarget = new FileInfo(Path.Combine(_target, "c.zip"));
            File.WriteAllText(inTarget.FullName, "already there");

            var result = Run(destination, errors, Local("a.zip"), Local("b.bak"), inTarget);

            Assert.Empty(errors);
            // With one destination there is a single result item, and its report text contains
            // Success.
            Assert.Equal(DestinationResult.State.Success, result.Items.Single().Result);
            Assert.Equal(new[] { "a.zip", "b.bak", "c.zip" }, Directory.GetFiles(_target).Select(Path.GetFileName).OrderBy(x => x));
            Assert.Contains(string.Format(Strings.FileIsOnTheDestination, "c.zip"), _log);
            Assert.Contains("Success", result.GetReport());
        }

        [Fact]
        public void Test_uploads_and_deletes_its_file_and_fails_on_consistency()
        {
            var configuration = Configure(new FolderDestinationConfiguration(), _target);
            configuration.CreateDestination().Test.Test();
            // A successful test removes the file it uploaded, so the target is empty again.
            Assert.Empty(Directory.GetFiles(_target));

            // With an empty path, Test throws the consistency error with code 1000 and the
            // folder-not-specified text.
            configuration.Path = string.Empty;
            var destination = configuration.CreateDestination();
            var e = Assert.Throws<DestinationException>(() => destination.Test.Test());
            Assert.Equal(1000, e.Code);
            Assert.Equal(LocalStrings.ConsistencyFolderNotSpecified, e.Message);

            // The destination was created before this change yet sees the new path, because it
            // reads the configuration object live.
            configuration.Path = Path.Combine(_root, "missing");
            destination.Consistency.CheckConsistency();
            Assert.Equal(LocalStrings.ConsistencyFolderNotExists, destination.Consistency.Messages.Single().Text);
            Assert.Equal(ConsistencyType.Error, destination.Consistency.Messages.Single().Type);
        }

        [Fact]
        public void Verify_names_the_file_whose_size_differs_from_its_source()
        {
            var destination = Configure(new FolderDestinationConfiguration(), _target).CreateDestination();
            File.WriteAllText(Path.Combine(_target, "a.zip"), "short");
            string message;

            // The stored copy holds 5 bytes ("short") while the local file holds the default
            // content of 11 bytes. The size comparison therefore fails, and message names both
            // sizes.
            Assert.False(destination.Files.VerifyFile(Local("a.zip"), "a.zip", out message));

            Assert.Equal("Checksum failed: File 'a.zip' size is 5 bytes but it's source file has 11 bytes.", message);
        }

        [Fact]
        public void Cleanup_deletes_old_backups_and_stale_temporary_files()
        {
            var configuration = Configure(new FolderDestinationConfiguration(), _target);
            // Writes a file whose content is its name and backdates its last write time by
            // ageInDays, in local time.
            Action<string, int> file = (name, ageInDays) =>
                {
                    var path = Path.Combine(_target, name);
                    File.WriteAllText(path, name);
                    File.SetLastWriteTime(path, DateTime.Now.AddDays(-ageInDays));
                };
            // With KeepDays 7, old.zip at 10 days is deleted and new.zip at 1 day is kept. old.txt
            // is kept despite its age, stale.tmp at 2 days is deleted and fresh.tmp at 0 days
            // stays.
            file("old.zip", 10);
            file("new.zip", 1);
            file("old.txt", 10);
            file("stale.tmp", 2);
            file("fresh.tmp", 0);

            configuration.CreateDestination().Files.Cleanup(new ExampleCleanupHandler(), () => false);

            Assert.Equal(new[] { "fresh.tmp", "new.zip", "old.txt" }, Directory.GetFiles(_target).Select(Path.GetFileName).OrderBy(x => x));
        }

        [Fact]
        public void Settings_dialog_edits_a_clone_and_confirms_or_cancels()
        {
            OnDialogThread(() =>
            {
                var configuration = Configure(new FolderDestinationConfiguration(), string.Empty);
                using (var form = new Form())
                {
                    var control = new ConfigurationControl { Dock = DockStyle.Fill };
                    var shown = new List<IConsistencyMessage>();
                    control.ConsistencyChanged += (sender, e) => shown.Add(e.AddedMessage);
                    form.Controls.Add(control);
                    control.Configuration = configuration;
                    form.Show();
                    // The empty path produces exactly one consistency message, which the control
                    // passes on through ConsistencyChanged.
                    Until(() => shown.Count > 0);
                    Assert.Equal(LocalStrings.ConsistencyFolderNotSpecified, shown.Single().Text);
                    var view = FindAll<FolderConfigurationControl>(control).Single();

                    var cancelled = false;
                    control.CancelConfiguration += (sender, e) => cancelled = true;
                    // Cancel raises CancelConfiguration, and the same control is then used again
                    // for confirming.
                    control.cancelButton.PerformClick();
                    Assert.True(cancelled);

                    // The first TextBox of the folder view is where the path is typed, as the Path
                    // assertion below shows.
                    FindAll<TextBox>(view).First().Text = _target;
                    var confirmed = false;
                    control.ConfirmConfiguration += (sender, e) => confirmed = true;
                    control.okButton.PerformClick();
                    Assert.True(confirmed);
                    // After confirming, control.Configuration carries _target while the original
                    // Path is still empty, so the control edits a clone.
                    Assert.Equal(_target, ((FolderDestinationConfiguration)control.Configuration).Path);
                    Assert.Equal(string.Empty, configuration.Path);
                }
            });
        }

        [Fact]
        public void Network_share_with_credentials_fails_in_the_connection_under_mono()
        {
            var configuration = Configure(new FolderDestinationConfiguration(), @"\\server\share");
            configuration.UserName = "user";
            configuration.Password = "password";
            var errors = new List<DestinationException>();

            var result = Run(configuration.CreateDestination(), errors, Local("a.zip"));

            // A UNC path with credentials fails with one error of code 2001. The run still returns
            // normally, with the item marked Failed.
            Assert.Equal(2001, errors.Single().Code);
            Assert.Equal(DestinationResult.State.Failed, result.Items.Single().Result);
        }

        #region The rules the jobs rest on

        /// <summary>
        /// Injects upload faults: while TransientFaults is positive, each upload throws a 2003
        /// DestinationException, and an upload of the file named by FailingFile throws IOException
        /// every time.
        /// </summary>
        private class FaultyFolderDestination : FolderDestination
        {
            internal int TransientFaults;
            internal string FailingFile;

            protected override IDestinationFiles CreateDestinationFiles()
            {
                return new FaultyFiles(this);
            }
        }

        private class FaultyFiles : FolderDestinationFiles
        {
            public FaultyFiles(IBackupDestination destination) : base(destination)
            {
            }

            protected override void DoUploadFile(FileInfo localFile, string remotePath)
            {
                var destination = (FaultyFolderDestination)Destination;
                // Checked before the counter, so an upload of the failing file does not use up a
                // transient fault.
                if (localFile.Name == destination.FailingFile)
                    throw new IOException("disk full");
                // Post-decrement compares the value before decrementing, so TransientFaults = 1
                // fails the first call and lets the second through, with the counter going from 1
                // to 0 and then to -1.
                if (destination.TransientFaults-- > 0)
                    throw new DestinationException(2003, "transient");
                base.DoUploadFile(localFile, remotePath);
            }

            /// <summary>
            /// Expose the protected path helpers to the path test.
            /// </summary>
            internal string FileName(string path)
            {
                return ExtractFileName(path);
            }

            internal string FilePath(string path)
            {
                return ExtractFilePath(path);
            }
        }

        /// <summary>
        /// Reports a maximum file size of 4 bytes, so any longer upload is refused.
        /// </summary>
        private class LimitedFolderConfiguration : FolderDestinationConfiguration
        {
            protected override IConfigurationInfo<IDestinationConfiguration> DoCreateConfigurationInfo()
            {
                return new LimitedInfo(this);
            }

            private class LimitedInfo : FolderConfigurationInfo
            {
                public LimitedInfo(FolderDestinationConfiguration configuration) : base(configuration)
                {
                }

                protected override long? DoGetMaxFileSize()
                {
                    return 4;
                }
            }
        }

        /// <summary>
        /// A folder configuration whose destination runs Script as its test and Check as its consistency check.
        /// </summary>
        private class ScriptedConfiguration : FolderDestinationConfiguration
        {
            /// <summary>
            /// Script receives the test's BackgroundWorker so it can watch CancellationPending.
            /// Check runs as the consistency check and may be null.
            /// </summary>
            internal Action<BackgroundWorker> Script;
            internal Action Check;

            /// <summary>
            /// Copies both delegates to the clone. DoTest calls Script without a null check, so a
            /// clone lacking it would throw.
            /// </summary>
            protected override DestinationConfigurationBase CreateClone()
            {
                return new ScriptedConfiguration { Script = Script, Check = Check };
            }

            /// <summary>
            /// Each destination created from this configuration type is a ScriptedDestination,
            /// which brings the scripted test and consistency check.
            /// </summary>
            protected override IBackupDestination DoCreateDestination()
            {
                return new ScriptedDestination();
            }
        }

        private class ScriptedDestination : FolderDestination
        {
            protected override IDestinationTest CreateTest()
            {
                return new ScriptedTest(this);
            }

            protected override IDestinationConsistency CreateConsistency()
            {
                return new ScriptedConsistency(this);
            }
        }

        private class ScriptedTest : DestinationTestBase
        {
            public ScriptedTest(IBackupDestination destination) : base(destination)
            {
            }

            public override string TestSuccessfullyText => "done";

            public override string TestTitle => "scripted";

            /// <summary>
            /// Reads the delegate from the destination's current configuration on each run.
            /// </summary>
            protected override void DoTest()
            {
                ((ScriptedConfiguration)Destination.Configuration).Script(Worker);
            }
        }

        private class ScriptedConsistency : DestinationConsistencyBase
        {
            public ScriptedConsistency(IBackupDestination destination) : base(destination)
            {
            }

            /// <summary>
            /// Check is invoked null-conditionally, so a configuration without one runs nothing
            /// here.
            /// </summary>
            protected override void DoCheckConsistency()
            {
                ((ScriptedConfiguration)Destination.Configuration).Check?.Invoke();
            }
        }

        [Fact]
        public void Cancel_in_the_test_dialog_cancels_the_running_test()
        {
            OnDialogThread(() =>
            {
                bool started = false, cancelled = false;
                var configuration = Configure(new ScriptedConfiguration
                {
                    Script = worker =>
                    {
                        started = true;
                        // Waits up to 20 seconds for the cancel request. SpinUntil returns true
                        // only if CancellationPending became true, and the test waits for that
                        // result.
                        cancelled = SpinWait.SpinUntil(() => worker.CancellationPending, 20000);
                    }
                }, _target);
                using (var form = new TestProgressForm { Destination = configuration.CreateDestination() })
                {
                    form.Show();
                    Until(() => started);

                    ((Button)form.Controls.Find("cancelButton", true)[0]).PerformClick();

                    Until(() => cancelled);
                    // A cancelled test leaves the form's Result null.
                    Assert.Null(form.Result);
                }
            });
        }

        [Fact]
        public void Asynchronous_test_reports_any_exception_as_a_failure()
        {
            var destination = Configure(new ScriptedConfiguration
            {
                Script = worker => { throw new IOException("disk gone"); }
            }, _target).CreateDestination();
            var outcomes = new List<string>();
            destination.Test.TestException += (sender, e) => outcomes.Add("failed");
            destination.Test.TestSuccess += (sender, e) => outcomes.Add("success");

            // The script's IOException becomes a TestException event and a Failed result whose
            // message contains the exception text. TestSuccess is not raised, since outcomes holds
            // one entry.
            destination.Test.TestAsync();
            Until(() => outcomes.Count == 1);
            Assert.Equal("failed", outcomes.Single());
            Assert.Equal(TestResult.Failed, destination.Test.Result.Result);
            Assert.Contains("disk gone", destination.Test.Result.Message);
        }

        [Fact]
        public void Asynchronous_consistency_check_that_throws_reports_an_error_message()
        {
            var fail = true;
            var destination = Configure(new ScriptedConfiguration
            {
                Check = () => { if (fail) throw new IOException("settings unreadable"); }
            }, _target).CreateDestination();
            var completed = 0;
            destination.Consistency.ConsistencyCheckComplete += (sender, e) => completed++;

            // The exception thrown by the asynchronous check becomes an Error message instead of
            // escaping. ConsistencyCheckComplete is still raised once.
            destination.Consistency.CheckConsistencyAsync();
            Until(() => completed == 1);
            var message = destination.Consistency.Messages.Single();
            Assert.Equal(ConsistencyType.Error, message.Type);
            Assert.Contains("settings unreadable", message.Text);

            // A later passing check leaves no messages, so the earlier error does not carry over.
            fail = false;
            destination.Consistency.CheckConsistency();
            Assert.Empty(destination.Consistency.Messages);
        }

        [Fact]
        public void Transient_fault_is_retried_and_other_faults_roll_back_uploaded_files()
        {
            var destination = new FaultyFolderDestination { TransientFaults = 1 };
            destination.Configuration = Configure(new FolderDestinationConfiguration(), _target);
            var errors = new List<DestinationException>();

            // TransientFaults = 1 makes the first attempt throw 2003. The worker retries, logs
            // TryingActionAgain and ends with no error.
            Run(destination, errors, Local("a.zip"));
            Assert.Empty(errors);
            Assert.Contains(Strings.TryingActionAgain, _log);

            // a.zip is removed so that the second run starts from an empty target.
            File.Delete(Path.Combine(_target, "a.zip"));
            destination.FailingFile = "b.zip";
            // The IOException on b.zip reaches errors as a single GeneralDestination error that
            // wraps it. The target ends up empty, so a.zip from the same run is removed as well.
            Run(destination, errors, Local("a.zip"), Local("b.zip"));
            var error = errors.Single();
            Assert.Equal(DestinationErrors.GeneralDestination, error.Code);
            Assert.IsType<IOException>(error.InnerException);
            Assert.Empty(Directory.GetFiles(_target));
        }

        [Fact]
        public void File_larger_than_the_size_limit_is_refused_before_upload()
        {
            var destination = Configure(new LimitedFolderConfiguration(), _target).CreateDestination();
            var uploads = 0;
            destination.Files.BeforeUpload += (sender, e) => uploads++;

            // The 6 bytes exceed the 4-byte limit, so the upload is refused with code 1004 before
            // BeforeUpload is raised, and nothing reaches the target.
            var e1 = Assert.Throws<DestinationException>(() => destination.Files.UploadFile(Local("big.zip", "123456")));

            Assert.Equal(1004, e1.Code);
            Assert.Equal(0, uploads);
            Assert.Empty(Directory.GetFiles(_target));
        }

        [Fact]
        public void Paths_are_combined_and_split_on_the_destination_separator()
        {
            var destination = new FaultyFolderDestination();
            destination.Configuration = Configure(new FolderDestinationConfiguration(), _target);
            var files = (FaultyFiles)destination.Files;

            // A trailing and a leading backslash merge into one at the join, but a doubled leading
            // one leaves two. A separator is added when neither part has one, and an empty first
            // part yields the second unchanged.
            Assert.Equal(@"a\b", files.CombinePaths(@"a\", @"\b"));
            Assert.Equal(@"a\\b", files.CombinePaths(@"a\", @"\\b"));
            Assert.Equal(@"a\b", files.CombinePaths("a", "b"));
            Assert.Equal("b", files.CombinePaths(string.Empty, "b"));
            // FileName returns the text after the last backslash, which is empty for a trailing
            // backslash. FilePath drops the name together with the doubled separator before it.
            Assert.Equal("c.zip", files.FileName(@"a\b\c.zip"));
            Assert.Equal(string.Empty, files.FileName(@"a\b\"));
            Assert.Equal("a", files.FilePath(@"a\\c.zip"));
            // A .tmp name gets an underscore appended, while any other extension is replaced by
            // .tmp. So x.zip uploads through x.tmp, and x.tmp through x.tmp_.
            Assert.Equal("x.tmp_", files.GetTemporaryFileName("x.tmp"));
            Assert.Equal("x.tmp", files.GetTemporaryFileName("x.zip"));
        }

        [Fact]
        public void Logger_drops_records_below_its_level()
        {
            // At Warning level, Info and Debug records are dropped, whether they are logged
            // through a helper or through Log directly.
            var logger = new DefaultLogger { Level = Severity.Warning };
            var messages = new List<string>();
            logger.OnLog += (sender, e) => messages.Add(e.Record.Message);

            logger.LogInfo("info");
            logger.Log(new DefaultLogRecord(Severity.Debug, "debug"));
            logger.LogWarning("warning");
            logger.LogError("error");

            Assert.Equal(new[] { "warning", "error" }, messages);
        }

        [Fact]
        public void Defaults_storage_saves_and_restores_nested_attributed_properties()
        {
            var configuration = Configure(new FolderDestinationConfiguration(), _target);
            configuration.KeepInfo = new DefaultBackupKeepInfo { KeepMonths = 3, KeepDays = 5 };
            var stored = new Dictionary<string, object>();
            var storage = new ConfigurationDefaultsStorage();
            // Keys join the attribute's Key and Name. Restore looks up the same key, so a property
            // missing from stored would throw KeyNotFoundException.
            storage.SaveProperty += (sender, e) => stored[e.ConfigurationAttribute.Key + "." + e.ConfigurationAttribute.Name] = e.Value;
            storage.RestoreProperty += (sender, e) => e.Value = stored[e.ConfigurationAttribute.Key + "." + e.ConfigurationAttribute.Name];

            storage.SaveConfiguration(configuration);
            configuration.KeepInfo = new DefaultBackupKeepInfo();
            storage.RestoreConfiguration(configuration);

            // There are exactly two entries, and both values come back into the fresh KeepInfo, so
            // the nested object's attributed properties are stored and restored.
            Assert.Equal(2, stored.Count);
            Assert.Equal(3, configuration.KeepInfo.KeepMonths);
            Assert.Equal(5, configuration.KeepInfo.KeepDays);
        }

        [Fact]
        public void Full_message_joins_the_chain_with_destination_codes()
        {
            var exception = new DestinationException(2001, "outer", new UnauthorizedAccessException("denied"));

            var message = exception.GetFullMessage();

            // The destination exception is prefixed with a quoted tag that ends in its code. The
            // inner exception follows after " > " as an access-denied text, and the message ends
            // with the inner message.
            Assert.StartsWith("\"SBFDS2001\": outer > Access denied for user \"", message);
            Assert.EndsWith("denied", message);
        }

        #endregion
    }
}
