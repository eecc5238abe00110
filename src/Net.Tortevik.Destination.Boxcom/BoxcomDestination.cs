/*
 * Presents a Box backup destination: it builds the connection, consistency, files and test parts
 * for the framework and keeps a display Text made of the user name and the path. Text is computed
 * on a BackgroundWorker because it may load the user profile through the Box provider. A failure
 * becomes an error hint, ErrorText and a consistency message. The destination subscribes to the
 * attached configuration's Path changes and authorization event and unsubscribes when that
 * configuration is replaced. Each of those events starts the text computation again.
 */
using System;
using System.Windows.Forms;
using NLog;
using Net.Tortevik.Destination.Boxcom.Business;
using Net.Tortevik.Destination.Boxcom.Resources;
using Net.Tortevik.Destination.Core;
using Net.Tortevik.Destination.Utils;
using System.ComponentModel;

namespace Net.Tortevik.Destination.Boxcom
{
	public class BoxcomDestination : BackupDestinationBase
	{
		private string _text;
		private string _errorText;

		public BoxcomDestination()
		{
			InitializeInstance(this);

			// A single message instance is reused, so a later success removes the same message
			// that a failure posted.
			TextErrorMessage = new DefaultConsistencyMessage("text:error:local-dst", ConsistencyType.Error, String.Empty, 1);
		}

		private static void InitializeInstance(BoxcomDestination destination)
		{
			destination.Name = "Box";
		}

		public override string Text
		{
			get
			{
				return _text;
			}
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
			string text;
			var queryConfiguration = Configuration as BoxcomDestinationConfiguration;
			if (queryConfiguration == null)
			{
				return String.Empty;
			}

			var configurationInfo = queryConfiguration.ConfigurationInfo as BoxcomConfigurationInfo;
			if (configurationInfo.IsSet)
			{
				// The profile is loaded only for an authorized configuration; otherwise the name
				// part stays empty. So path /Backups with no token gives ": /Backups", and with
				// profile name N gives "N: /Backups".
				var usrInfo = configurationInfo.IsAuthorized() ? configurationInfo.GetUserInfo() : null;
				text = usrInfo != null ? usrInfo.Name : String.Empty;
				if (!String.IsNullOrEmpty(queryConfiguration.Path))
				{
					text += string.Format(": {0}", queryConfiguration.Path);
				}
			}
			else
			{
				text = LocalStrings.DestinationNotSetText;
			}

			return text;
		}

		private BackgroundWorker _textWorker;

		private void UpdateTextAsync()
		{
			// IsBusy is cleared only when the latest worker completes.
			IsBusy = true;

			var backgroundWorker = new BackgroundWorker() { WorkerSupportsCancellation = true };
			// Only the latest worker's result is shown, when the path changes while one runs.
			_textWorker = backgroundWorker;
				backgroundWorker.DoWork += (sender, args) =>
				{
					try
					{
						// Exceptions are stored as the result instead of thrown, so the completion
						// handler can tell a string from an error by its type.
						args.Result = EvaluateText();
					}
					catch (Exception ex)
					{
						args.Result = ex;
					}
				};

				backgroundWorker.RunWorkerCompleted += (sender, args) =>
				{
					// Results from workers that a newer call replaced are dropped, leaving Text
					// and IsBusy to the latest worker.
					if (sender != _textWorker) return;
					var exception = args.Result as Exception;
					if (exception != null)
					{
						Text = LocalStrings.ErrorHint;
						ErrorText = ExceptionTool.GetFullMessage(exception);
						TextErrorMessage.Text = ErrorText;
						Consistency.PostAddConsistencyMessage(TextErrorMessage);
					}
					else
					{
						ErrorText = String.Empty;
						Text = args.Result as string;
						TextErrorMessage.Text = String.Empty;
						Consistency.PostRemoveConsistencyMessage(TextErrorMessage);
					}

					IsBusy = false;
				};

				// The progress message stays until completion replaces it with the text or the
				// error hint.
				Text = LocalStrings.ConnectionProgressMessage;
				backgroundWorker.RunWorkerAsync();
		}

		public override string Name { get; protected set; }

		protected override IDestinationConnection CreateConnection()
		{
			return new BoxcomDestinationConnection(this);
		}

		protected override IDestinationConsistency CreateConsistency()
		{
			return new BoxcomDestinationConsistency(this);
		}

		protected override IDestinationFiles CreateDestinationFiles()
		{
			return new BoxcomDestinationFiles(this);
		}

		protected override IDestinationTest CreateTest()
		{
			return new BoxcomDestinationTest(this);
		}

		protected override void OnConfigurationChanging(IDestinationConfiguration configuration)
		{
			base.OnConfigurationChanging(configuration);

			var queryConfiguration = configuration as BoxcomDestinationConfiguration;
			if (queryConfiguration != null)
			{
				// Handlers are removed from the outgoing configuration so that it no longer
				// updates this destination's text.
				queryConfiguration.PropertyChanged -= OnConfigurationPropertyChanged;
				queryConfiguration.InitializeAuthorization -= OnInitializeAuthorization;
			}
		}

		protected override void OnConfigurationChanged(IDestinationConfiguration configuration)
		{
			base.OnConfigurationChanged(configuration);

			var queryConfiguration = configuration as BoxcomDestinationConfiguration;
			if (queryConfiguration != null)
			{
				queryConfiguration.PropertyChanged += OnConfigurationPropertyChanged;
				queryConfiguration.InitializeAuthorization += OnInitializeAuthorization;
				// Text is recomputed at once for the newly attached configuration.
				UpdateTextAsync();
			}
		}

		private void OnConfigurationPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "Path")
			{
				UpdateTextAsync();
			}
		}

		private void OnInitializeAuthorization(object sender, EventArgs e)
		{
			UpdateTextAsync();
			// A new authorization can change the unauthorized consistency result, so consistency
			// is checked again along with the text.
			Consistency.CheckConsistency();
		}

		public string ErrorText
		{
			get { return _errorText; }
			private set
			{
				if (_errorText != value)
				{
					_errorText = value;

					RaisePropertyChanged("ErrorText");
				}
			}
		}

		internal IConsistencyMessage TextErrorMessage
		{
			get;
			private set;
		}
	}
}
