/*
 * Presents a Google Drive backup destination as a display text and an error text, which refresh in
 * the background when a configuration is attached, when its Path changes, or when a new
 * authorization is saved. OnConfigurationChanged subscribes to the configuration's PropertyChanged
 * and InitializeAuthorization events, and OnConfigurationChanging unsubscribes them. Both handlers
 * lead to UpdateTextAsync, which runs EvaluateText on a BackgroundWorker and publishes the
 * outcome. EvaluateText builds the text from the stored user info and the path, and adds or
 * removes one reused consistency warning to match. The factory overrides hand this instance to the
 * connection, consistency, files and test helpers, and DoCheckExecution gates runs by license
 * level.
 */
using System;
using System.Linq;
using System.ComponentModel;
using Net.Tortevik.Destination.Core;
using Net.Tortevik.Destination.Utils;

namespace Com.Tortevik.Destination.GoogleDrive
{
	public class GoogleDriveDestination : BackupDestinationBase
	{
		private string _text;
		/// <summary>
		/// Minimum license level a demo-mode job needs; DoCheckExecution compares against it and
		/// also asks the license provider for its display name.
		/// </summary>
		internal const int LicenseLevel = 1;
		private string _errorText;

		public GoogleDriveDestination()
		{
			InitializeInstance(this);
			// This one message object is reused for the instance's lifetime, so every post-add or
			// post-remove in EvaluateText refers to the same warning.
			TextErrorMessage = new DefaultConsistencyMessage("text:error:local-dst", ConsistencyType.Warning, 
				string.Empty, 1);
		}

		private static void InitializeInstance(GoogleDriveDestination destination)
		{
			destination.Name = "Google Drive";
		}

		public override string Text
		{
			get {return _text;}
			protected set
			{
				// Raising only on a real change avoids redundant notifications when the worker
				// publishes the same text again.
				if (_text != value)
				{
					_text = value;
					RaisePropertyChanged(nameof(Text));
				}
			}
		}

		/// <summary>
		/// Returns the user name or error message, then ": path" when a path is set; a name N with
		/// path P gives "N: P". When the info is not set, it returns the not-set text and leaves
		/// the warning alone.
		/// </summary>
		private string EvaluateText()
		{
			string result;
			var configurationInfo = Configuration.ConfigurationInfo;
			if (configurationInfo.IsSet)
			{
				try
				{
					// If the info is not a GoogleDriveConfigurationInfo, the null cast throws
					// here, and the catch below turns it into the error hint.
					var userinfo = (configurationInfo as GoogleDriveConfigurationInfo).Userinfo;
					if (userinfo != null)
					{
						if (userinfo.Error != null)
						{
							result = userinfo.Error.Message;
							// The short message goes into the text, while the warning carries the
							// full message chain from ExceptionTool.
							TextErrorMessage.Text = ExceptionTool.GetFullMessage(userinfo.Error);
							Consistency.PostAddConsistencyMessage(TextErrorMessage);
							ErrorText = Resources.LocalStrings.ErrorHint;
						}
						else if (userinfo.Userinfo != null)
						{
							result = userinfo.Userinfo.Name;
							TextErrorMessage.Text = string.Empty;
							Consistency.PostRemoveConsistencyMessage(TextErrorMessage);
							ErrorText = string.Empty;
						}
						else
						{
							result = string.Empty;
							TextErrorMessage.Text = string.Empty;
							Consistency.PostRemoveConsistencyMessage(TextErrorMessage);
							ErrorText = string.Empty;
						}
					}
					else
					{
						result = string.Empty;
						TextErrorMessage.Text = string.Empty;
						Consistency.PostRemoveConsistencyMessage(TextErrorMessage);
						ErrorText = string.Empty;
					}
					// The path is appended on every non-exception branch, so an empty result with
					// path P still yields ": P".
					var configuration = Configuration as GoogleDriveDestinationConfiguration;
					if (!string.IsNullOrEmpty(configuration.Path))
					{
						result += $@": {configuration.Path}";
					}
				}
				catch (Exception exception)
				{
					// Any failure here becomes the error hint text plus a posted warning holding
					// the full message.
					var error = ExceptionTool.GetFullMessage(exception);
					ErrorText = error;
					result = Resources.LocalStrings.ErrorHint;
					TextErrorMessage.Text = error;
					Consistency.PostAddConsistencyMessage(TextErrorMessage);
				}
			}
			else
			{
				result = Resources.LocalStrings.GoogleDriveDestinationNotSet;
			}
			return result;
		}

		internal IConsistencyMessage TextErrorMessage { get; private set; }

		/// <summary>
		/// Runs EvaluateText off the calling thread. IsBusy stays true until the completion handler
		/// clears it.
		/// </summary>
		private void UpdateTextAsync()
		{
			IsBusy = true;
			var worker = new BackgroundWorker {WorkerSupportsCancellation = true};
			worker.DoWork += (sender, args) =>
			{
				try
				{
					args.Result = EvaluateText();
				}
				catch (Exception exception)
				{
					// The exception is stored as the Result rather than rethrown, so the
					// completion handler can tell it apart from a string by its type.
					args.Result = exception;
				}
			};
			worker.RunWorkerCompleted += (sender, args) =>
			{
				var exception = args.Result as Exception;
				if (exception != null)
				{
					Text = Resources.LocalStrings.ErrorHint;
					ErrorText = ExceptionTool.GetFullMessage(exception);
				}
				else
				{
					ErrorText = string.Empty;
					Text = args.Result as string;
				}
				IsBusy = false;
			};
			// The progress text is set before the worker starts and stays visible until the
			// completion handler replaces it.
			Text = Resources.LocalStrings.ConnectProgressMessage;
			worker.RunWorkerAsync();
		}

		public override string Name { get; protected set; }

		protected override IDestinationConnection CreateConnection()
		{
			return new GoogleDriveDestinationConnection(this);
		}

		protected override IDestinationConsistency CreateConsistency()
		{
			return new GoogleDriveDestinationConsistency(this);
		}

		protected override IDestinationFiles CreateDestinationFiles()
		{
			return new GoogleDriveDestinationFiles(this);
		}

		protected override IDestinationTest CreateTest()
		{
			return new GoogleDriveDestinationTest(this);
		}

		/// <summary>
		/// First polls every 250 ms until the job has no active requests. It then refuses a demo
		/// run whose license level is below LicenseLevel, and the message names the required
		/// license and the upgrade URL.
		/// </summary>
		protected override bool DoCheckExecution(out string message)
		{
			var jobDescription = Configuration.JobDescription;
			while (jobDescription.ActiveRequests.Any())
			{
				System.Threading.Thread.Sleep(250);
			}
			if (jobDescription.ExecutionMode == ApplicationExecutionMode.Demo &&
				jobDescription.LicenseLevel < LicenseLevel)
			{
				message = string.Format(Resources.LocalStrings.LicenseErrorMessage0Upgrade1,
					Net.Tortevik.Destination.License.LicenseProvider.GetLicenseName(LicenseLevel),
					jobDescription.UpgradeUrl);
				return false;
			}
			message = string.Empty;
			return true;
		}

		protected override void OnConfigurationChanging(IDestinationConfiguration configuration)
		{
			// Unhooking from the outgoing configuration pairs with the hooks in
			// OnConfigurationChanged, so handlers are not attached twice to a reused
			// configuration.
			base.OnConfigurationChanging(configuration);
			var gConfiguration = configuration as GoogleDriveDestinationConfiguration;
			if (gConfiguration != null)
			{
				gConfiguration.PropertyChanged -= OnConfigurationPropertyChanged;
				gConfiguration.InitializeAuthorization -= OnInitializeAuthorization;
			}
		}

		protected override void OnConfigurationChanged(IDestinationConfiguration configuration)
		{
			base.OnConfigurationChanged(configuration);
			var gConfiguration = configuration as GoogleDriveDestinationConfiguration;
			if (gConfiguration != null)
			{
				gConfiguration.PropertyChanged += new PropertyChangedEventHandler(OnConfigurationPropertyChanged);
				gConfiguration.InitializeAuthorization += OnInitializeAuthorization;
				// The text is re-evaluated as soon as a Google Drive configuration is attached.
				UpdateTextAsync();
			}
		}

		private void OnConfigurationPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				// Only Path affects the text, so other property changes do not start a refresh.
				case nameof(GoogleDriveDestinationConfiguration.Path):
					UpdateTextAsync();
					break;
			}
		}

		/// <summary>
		/// The connection raises this after it saves a new authorization, so the user info shown
		/// can change.
		/// </summary>
		private void OnInitializeAuthorization(object sender, EventArgs e)
		{
			UpdateTextAsync();
		}

		public string ErrorText
		{
			get {return _errorText;}
			private set
			{
				if (_errorText != value)
				{
					_errorText = value;
					RaisePropertyChanged(nameof(ErrorText));
				}
			}
		}
	}
}
