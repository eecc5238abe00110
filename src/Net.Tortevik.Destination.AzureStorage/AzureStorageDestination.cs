/*
 * Represents the Azure Storage backup destination and creates the connection, consistency, files
 * and test objects that do its work. It keeps a display text built from the configuration and
 * rebuilds it whenever the configuration is swapped or one of its properties changes. Before
 * execution it waits until the job has no active requests, then blocks test-mode runs whose
 * license level is too low.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Serialization;
using Net.Tortevik.Destination.AzureStorage.Resources;
using Net.Tortevik.Destination.Core;
using Net.Tortevik.Destination.License;

namespace Net.Tortevik.Destination.AzureStorage
{
	public class AzureStorageDestination : BackupDestinationBase
	{
		private string _text;
		/// <summary>
		/// Minimum license level for this destination; the consistency check and DoCheckExecution
		/// both compare the job's level against it.
		/// </summary>
		internal const int LicenseLevel = 3;

		public AzureStorageDestination()
		{
			InitializeInstance(this);
		}

		private static void InitializeInstance(AzureStorageDestination destination)
		{
			destination.Name = "Azure Storage";
		}

		[XmlIgnore]
		public override string Text
		{
			get
			{
				return _text;
			}
			protected set
			{
				// The event is raised only on a real change, so recomputing the same text triggers
				// no listeners.
				if (_text != value)
				{
					_text = value;
					RaisePropertyChanged("Text");
				}
			}
		}

		private string EvaluateText()
		{
			var configuration = Configuration as AzureStorageConfiguration;
			if (configuration != null)
			{
				if (!configuration.ConfigurationInfo.IsSet)
				{
					return LocalStrings.ConfigurationNotSetMessage;
				}
				// For example, container "backups" with path "daily" gives "Azure Storage:
				// backups: daily", and with no path gives "Azure Storage: backups".
				return (!String.IsNullOrEmpty(configuration.Path))
					? String.Format("Azure Storage: {0}: {1}", configuration.ContainerName, configuration.Path)
					: String.Format("Azure Storage: {0}", configuration.ContainerName);
			}
			return String.Empty;
		}

		[XmlIgnore]
		public override string Name { get; protected set; }

		protected override IDestinationConnection CreateConnection()
		{
			return new AzureStorageConnection(this);
		}

		protected override IDestinationConsistency CreateConsistency()
		{
			return new AzureStorageConsistency(this);
		}

		protected override IDestinationFiles CreateDestinationFiles()
		{
			return new AzureStorageFiles(this);
		}

		protected override IDestinationTest CreateTest()
		{
			return new AzureStorageTest(this);
		}

		protected override bool DoCheckExecution(out string message)
		{
			var jobDescription = Configuration.JobDescription;
			// Polls every 250 ms until no requests are active, with no timeout.
			while (jobDescription.ActiveRequests.Any())
			{
				Thread.Sleep(250);
			}
			// The license is checked here only in Test mode; a failure returns false with the
			// formatted upgrade message in the out parameter.
			if ((jobDescription.ExecutionMode == ApplicationExecutionMode.Test)
				&& (jobDescription.LicenseLevel < LicenseLevel))
			{
				message = String.Format(LocalStrings.LicenseErrorMessage0Upgrade1,
					Net.Tortevik.Destination.License.LicenseProvider.GetLicenseName(LicenseLevel),
					jobDescription.UpgradeUrl);
				return false;
			}
			message = String.Empty;
			return true;
		}

		protected override void OnConfigurationChanging(IDestinationConfiguration configuration)
		{
			base.OnConfigurationChanging(configuration);
			if (configuration != null)
			{
				// Detaches from the outgoing configuration so that it no longer updates Text after
				// being replaced.
				configuration.PropertyChanged -= OnConfigurationPropertyChanged;
			}
		}

		protected override void OnConfigurationChanged(IDestinationConfiguration configuration)
		{
			base.OnConfigurationChanged(configuration);
			if (configuration != null)
			{
				// Text is computed immediately, because the listener only reacts to later property
				// changes.
				configuration.PropertyChanged += OnConfigurationPropertyChanged;
				Text = EvaluateText();
			}
		}

		private void OnConfigurationPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			Text = EvaluateText();
		}
	}
}
