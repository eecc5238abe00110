/*
 * Runs one destination from the command line, or hands export-bacpac over to BacpacExport. For a
 * destination it builds the configuration of the named kind, applies the Name=Value settings and
 * may open the settings dialog. It then tests, uploads and cleans up, in that order, through one
 * destination created from the final configuration. The job description is shared by the
 * configuration, the dialog and the worker. A failed step marks the run as failed, but the later
 * steps still run.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Net.Tortevik.Destination.CommonControls.Configuration;
using Net.Tortevik.Destination.Core;
using Net.Tortevik.Destination.Utils;

namespace DestinationsExample
{
    /// <summary>
    /// Plays the host program's part: creates a destination of the given kind, sets its
    /// properties, shows its settings dialog, tests it, uploads files and cleans it up.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// {0} is filled with the kind names when printed; the last line reuses the export
        /// command's usage.
        /// </summary>
        private const string Usage =
            "DestinationsExample <kind> [--dialog] [--test] [--cleanup] [Name=Value ...] [files ...]\n" +
            "  kinds: {0}\n" +
            "or: " + BacpacExport.Usage;

        /// <summary>
        /// WinForms dialogs, including the settings form, need a single-threaded apartment on the
        /// calling thread.
        /// </summary>
        [STAThread]
        private static int Main(string[] args)
        {
            // The export command is matched exactly and gets the remaining arguments; it never
            // reaches the destination kinds.
            if (args.Length > 0 && args[0] == BacpacExport.Command)
                return BacpacExport.Run(args.Skip(1).ToArray());

            Func<IDestinationConfiguration> create;
            // "Folder" does not match "folder", so a wrongly cased kind prints the usage and exits
            // with 1.
            if (args.Length == 0 || !Kinds.All.TryGetValue(args[0], out create))
            {
                Console.WriteLine(Usage, string.Join(", ", Kinds.All.Keys));
                return 1;
            }

            // Everything after the kind is sorted by shape: "--" flags, "Name=Value" settings, and
            // any other argument as a file to upload; unknown flags are ignored.
            var options = args.Skip(1).ToList();
            // An ExternalCommonPath app setting overrides the per-user application data folder.
            var job = new ExampleJobDescription(ConfigurationManager.AppSettings["ExternalCommonPath"] ?? ExampleJobDescription.DefaultExternalCommonPath);
            var configuration = create();
            // KeepInfo is set before the settings are applied so that a dotted name such as
            // KeepInfo.KeepDays=7 reaches this object.
            configuration.KeepInfo = new DefaultBackupKeepInfo();
            configuration.JobDescription = job;
            foreach (var setting in options.Where(x => !x.StartsWith("--") && x.Contains("=")))
            {
                // Splitting into at most two parts keeps later "=" signs in the value: "Path=a=b"
                // sets Path to "a=b".
                var parts = setting.Split(new[] { '=' }, 2);
                SetProperty(configuration, parts[0], parts[1]);
            }
            var files = options.Where(x => !x.StartsWith("--") && !x.Contains("=")).Select(x => new FileInfo(x)).ToList();

            // The dialog starts from the configuration with the command-line settings already
            // applied; on OK the returned configuration replaces it.
            if (options.Contains("--dialog"))
            {
                configuration = ShowDialog(configuration, job);
                if (configuration == null)
                {
                    Console.WriteLine("Cancelled.");
                    return 1;
                }
            }

            var logger = new DefaultLogger();
            logger.OnLog += (sender, e) => Console.WriteLine("[{0}] {1}", e.Record.Severity, e.Record.Message);
            var worker = new DestinationsWorker { JobDescription = job, Logger = logger };
            // One destination is created from the final configuration and serves the test, the
            // uploads and the cleanup alike.
            var destination = configuration.CreateDestination();
            worker.AddDestination(destination);
            var success = true;

            if (options.Contains("--test"))
            {
                try
                {
                    // A failed test is reported and marks the run as failed, but uploads and
                    // cleanup still run.
                    destination.Test.Test();
                    Console.WriteLine("Test: {0}", destination.Test.TestSuccessfullyText);
                }
                catch (Exception e)
                {
                    Console.WriteLine("Test failed: {0}", e.GetFullMessage());
                    success = false;
                }
            }

            if (files.Count > 0)
            {
                var errors = 0;
                // The cancel callback always answers false, so the run is never cancelled; each
                // error passed to the callback is counted and printed.
                var result = worker.Run(files, () => false, e =>
                    {
                        errors++;
                        Console.WriteLine("Error: {0}", e.GetFullMessage());
                    }, string.Join(", ", files.Select(x => x.Name)), null);
                Console.WriteLine(result.GetReport());
                // The exit code becomes 1 if any upload error was reported, though the report is
                // still printed.
                success &= errors == 0;
            }

            if (options.Contains("--cleanup"))
            {
                try
                {
                    // ExampleCleanupHandler chooses the root files to delete; the cancel callback
                    // never cancels.
                    destination.Files.Cleanup(new ExampleCleanupHandler(), () => false);
                    Console.WriteLine("Cleanup done.");
                }
                catch (Exception e)
                {
                    Console.WriteLine("Cleanup failed: {0}", e.GetFullMessage());
                    success = false;
                }
            }

            return success ? 0 : 1;
        }

        /// <summary>
        /// Sets a property of the configuration by name; a dotted name such as KeepInfo.KeepDays
        /// sets a property of a nested object.
        /// </summary>
        private static void SetProperty(object target, string name, string value)
        {
            // Example: "KeepInfo.KeepDays" walks to the KeepInfo object and sets KeepDays on it; a
            // plain "Path" skips the walk.
            var names = name.Split('.');
            foreach (var part in names.Take(names.Length - 1))
            {
                // Each step reads the current value of a public property, matched
                // case-sensitively, so the nested object must already exist.
                target = target.GetType().GetProperty(part).GetValue(target, null);
            }
            var property = target.GetType().GetProperty(names.Last());
            if (property == null)
                throw new ArgumentException(string.Format("{0} has no property {1}", target.GetType().Name, name));
            // The text is converted with the property type's TypeConverter in the invariant
            // culture, so "7" becomes an int and "true" a bool.
            property.SetValue(target, TypeDescriptor.GetConverter(property.PropertyType).ConvertFromInvariantString(value), null);
        }

        /// <summary>
        /// Shows the settings dialog; returns the saved configuration, or null when cancelled.
        /// </summary>
        private static IDestinationConfiguration ShowDialog(IDestinationConfiguration configuration, IJobDescription job)
        {
            Application.EnableVisualStyles();
            // The form installs the WinForms synchronization context; the steps after the dialog
            // run without a message loop, so the previous context is put back when it closes.
            var context = SynchronizationContext.Current;
            // The control gets the job's license level.
            var control = new ConfigurationControl { Dock = DockStyle.Fill, LicenseLevel = job.LicenseLevel };
            using (var form = new Form { Width = 640, Height = 520 })
            {
                form.Controls.Add(control);
                // The configuration is given after the control is on the form, and the form's
                // title is then taken from the control's text.
                control.Configuration = configuration;
                form.Text = control.Text;
                // Setting DialogResult on a modal form closes it, so either event ends ShowDialog.
                control.ConfirmConfiguration += (sender, e) => form.DialogResult = DialogResult.OK;
                control.CancelConfiguration += (sender, e) => form.DialogResult = DialogResult.Cancel;
                var result = form.ShowDialog();
                SynchronizationContext.SetSynchronizationContext(context);
                // The control's current Configuration is returned on OK, and the caller goes on
                // with that object.
                return result == DialogResult.OK ? control.Configuration : null;
            }
        }
    }
}
