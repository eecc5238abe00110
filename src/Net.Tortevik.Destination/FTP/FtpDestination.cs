/*
 * FTP destination that keeps Text, its display string, in step with its configuration and refuses
 * protocols needing a higher license. Text is recomputed when a configuration is assigned and on
 * each of its property changes, alongside the base class's own handler that deactivates the
 * connection. CheckExecution first waits until the job has no active requests, then checks the
 * job's license level against LicenseLevelForExtProtocols unless running in trial mode.
 */
#region Using Directives

using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;

using Net.Tortevik.Destination.Core;
using Net.Tortevik.Destination.Properties;
using Net.Tortevik.Destination.License;

#endregion

namespace Net.Tortevik.Destination.FTP
{
	public class FtpDestination: BackupDestinationBase
	{
		/// <summary>
		/// Lowest license level at which the SslExplicit, SslImplicit and Sftp protocols pass
		/// CheckExecution.
		/// </summary>
		internal const int LicenseLevelForExtProtocols = 3;
		
		public FtpDestination()
		{
			InitializeInstance(this);
		}
		
		private static void InitializeInstance(FtpDestination destination)
		{
			// Name is fixed here at construction; its setter is protected.
			destination.Name = "FTP";
		}

		#region Implementation of IDestinationDescription

		private string _text;
		
		public override string Text
		{
			get { return _text; }
			protected set
			{
				if (_text != value)
				{
					_text = value;
					RaisePropertyChanged("Text");
				}
			}
		}

		private string EvaluateText()
		{
			FtpDestinationConfiguration config = Configuration as FtpDestinationConfiguration;
			string text;
			// For SFTP with Uri "srv", Port 22 and Path "backup" the text is "SFTP:srv:22/backup";
			// an empty Path drops the "/backup" part, and other protocols show only the Uri.
			if (config.ConfigurationInfo.IsSet)
			{
				if (config.Protocol == FtpProtocol.Sftp)
				{
					text = string.Format("SFTP:{0}:{1}{2}", config.Uri, config.Port, string.IsNullOrEmpty(config.Path) ? string.Empty : string.Format("/{0}", config.Path));
				}
				else
				{
					text = config.Uri;
				}
			}
			else
			{
				text = LocalStrings.FtpNotSetText;
			}
			return text;
		}
		
		public override string Name { get; protected set; }

		protected override IDestinationConnection CreateConnection()
		{
			return new FtpDestinationConnection(this);
		}

		protected override IDestinationConsistency CreateConsistency()
		{
			return new FtpDestinationConsistency(this);
		}

		protected override IDestinationFiles CreateDestinationFiles()
		{
			return new FtpDestinationFiles(this);
		}
		
		protected override IDestinationTest CreateTest()
		{
			return new FtpDestinationTest(this);
		}

		protected override void OnConfigurationChanging(IDestinationConfiguration configuration)
		{
			// The base class unhooks its own private handler; this removes the separate FTP
			// handler that refreshes Text.
			base.OnConfigurationChanging(configuration);
			if (configuration != null)
			{
				configuration.PropertyChanged -= OnConfigurationPropertyChanged;
			}
		}
		
		protected override void OnConfigurationChanged(IDestinationConfiguration configuration)
		{
			// Text is recomputed only for a non-null configuration, so assigning null keeps the
			// previous Text.
			base.OnConfigurationChanged(configuration);
			if (configuration != null)
			{
				configuration.PropertyChanged += OnConfigurationPropertyChanged;
				Text = EvaluateText();
			}
		}

		private void OnConfigurationPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			Text = EvaluateText();
		}
		
		protected override bool  DoCheckExecution(out string message)
		{
			// Wait while activity is finished
			IJobDescription description = Configuration.JobDescription;
			// Polls every 100 ms on the calling thread until the job's active requests are empty,
			// with no timeout.
			while(description.ActiveRequests.Any())
			{
				Thread.Sleep(100);
			}
			
			bool trialMode = Configuration.JobDescription.ExecutionMode == ApplicationExecutionMode.Trial;
			// Trial mode skips the check. At level 2 with SslExplicit the method returns false
			// with a message; plain protocols pass at any level.
			if (description.LicenseLevel < LicenseLevelForExtProtocols && !trialMode)
			{
				FtpDestinationConfiguration configuration = Configuration as FtpDestinationConfiguration;
				if (configuration.Protocol == FtpProtocol.SslExplicit ||
					configuration.Protocol == FtpProtocol.SslImplicit ||
					configuration.Protocol == FtpProtocol.Sftp)
				{
					message = GetInvalidLicenseMessage(configuration.Protocol);
					return false;
				}
			}
			message = string.Empty;
			return true;
		}

		internal static string GetInvalidLicenseMessage(FtpProtocol protocol)
		{
			// The message names license levels 3 and 4 as the ones offering the protocol.
			string proximityLicense = Net.Tortevik.Destination.License.LicenseProvider.GetLicenseName(3);
			string priorityLicense = Net.Tortevik.Destination.License.LicenseProvider.GetLicenseName(4);
			string message = string.Format("{0} option is available in {1} and {2} versions only", protocol, proximityLicense, priorityLicense);
			
			return message;
		}
		
		#endregion
	}
}
