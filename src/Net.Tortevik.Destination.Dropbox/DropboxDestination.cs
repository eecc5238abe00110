/*
 * Represents the Dropbox backup target to the host and creates its connection, consistency, file
 * and test parts. It keeps its display Text in step with the configuration it is given. When a
 * configuration is attached, it subscribes to that configuration's property changes and
 * authorization event and computes Text. A completed sign-in recomputes Text and reruns the
 * consistency check.
 */
using System;
using System.ComponentModel;
using Net.Tortevik.Destination.Core;
using Net.Tortevik.Destination.Dropbox.Resources;

namespace Net.Tortevik.Destination.Dropbox
{
	public class DropboxDestination : BackupDestinationBase
	{
		private string _text;

		public DropboxDestination()
		{
			InitializeInstance(this);
		}

		private static void InitializeInstance(DropboxDestination destination)
		{
			destination.Name = "Dropbox";
		}

		public override string Text
		{
			get
			{
				return _text;
			}
			protected set
			{
				// Listeners are notified only on a real change, so recomputing the same text
				// raises nothing.
				if (_text != value)
				{
					_text = value;

					RaisePropertyChanged("Text");
				}
			}
		}

		/// <summary>
		/// The folder on the Dropbox, such as "/Backups"; the account itself is shown by the
		/// profile page, so no call to the Dropbox is made here.
		/// </summary>
		private string EvaluateText()
		{
			var dropboxConfiguration = Configuration as DropboxDestinationConfiguration;
			if (dropboxConfiguration == null)
			{
				return String.Empty;
			}

			// IsSet is kept by the configuration info and turns true on sign-in or when a path is
			// chosen.
			if (!dropboxConfiguration.ConfigurationInfo.IsSet)
			{
				return LocalStrings.DropboxConfigurationNotSetText;
			}

			// Surrounding separators are trimmed and one leading slash is added: "\Backups/" gives
			// "/Backups", and a null or empty Path gives "/".
			return "/" + (dropboxConfiguration.Path ?? String.Empty).Trim('/', '\\');
		}

		public override string Name { get; protected set; }

		protected override IDestinationConnection CreateConnection()
		{
			return new DropboxDestinationConnection(this);
		}

		protected override IDestinationConsistency CreateConsistency()
		{
			return new DropboxDestinationConsistency(this);
		}

		protected override IDestinationFiles CreateDestinationFiles()
		{
			return new DropboxDestinationFiles(this);
		}

		protected override IDestinationTest CreateTest()
		{
			return new DropboxDestinationTest(this);
		}

		protected override void OnConfigurationChanging(IDestinationConfiguration configuration)
		{
			base.OnConfigurationChanging(configuration);

			var dropboxConfiguration = configuration as DropboxDestinationConfiguration;
			if (dropboxConfiguration != null)
			{
				// Unsubscribing from the outgoing configuration stops it from updating this
				// destination after it is replaced.
				dropboxConfiguration.PropertyChanged -= OnConfigurationPropertyChanged;
				dropboxConfiguration.InitializeAuthorization -= OnInitializeAuthorization;
			}
		}

		protected override void OnConfigurationChanged(IDestinationConfiguration configuration)
		{
			base.OnConfigurationChanged(configuration);

			var dropboxConfiguration = configuration as DropboxDestinationConfiguration;
			if (dropboxConfiguration != null)
			{
				dropboxConfiguration.PropertyChanged += OnConfigurationPropertyChanged;
				dropboxConfiguration.InitializeAuthorization += OnInitializeAuthorization;
				Text = EvaluateText();
			}
		}

		private void OnConfigurationPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Only a Path change recomputes the text here; a sign-in reaches it through
			// OnInitializeAuthorization.
			if (e.PropertyName == "Path")
			{
				Text = EvaluateText();
			}
		}

		private void OnInitializeAuthorization(object sender, EventArgs e)
		{
			Text = EvaluateText();
			// Rerunning the check after a sign-in removes the unauthorized error that was added
			// while the account was not signed in.
			Consistency.CheckConsistency();
		}
	}
}
