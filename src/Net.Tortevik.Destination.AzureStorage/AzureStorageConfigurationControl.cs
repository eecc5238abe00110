/*
 * Edits an Azure Storage configuration through five bound fields and the shared cleanup settings.
 * Assigning Configuration unbinds the old object, creates a Destination from the new one and binds
 * each field with OnPropertyChanged, so typing writes straight into the configuration.
 * UpdateConfiguration pushes every bound value once more and then runs the destination's
 * consistency check.
 */
using System.Windows.Forms;
using Net.Tortevik.Destination.CommonControls.Configuration;
using Net.Tortevik.Destination.Core;

namespace Net.Tortevik.Destination.AzureStorage
{
	/// <summary>
	/// The Azure Storage settings view: account name, access key, container, path, "use HTTPS" and
	/// the cleanup settings, bound to the configuration it is given.
	/// </summary>
	public class AzureStorageConfigurationControl : UserControl, IConfigurationControl
	{
		private readonly TextBox accountNameTextBox = new TextBox { Dock = DockStyle.Fill };
		/// <summary>
		/// The access key is masked with the system password character.
		/// </summary>
		private readonly TextBox accessKeyTextBox = new TextBox { Dock = DockStyle.Fill, UseSystemPasswordChar = true };
		private readonly TextBox containerNameTextBox = new TextBox { Dock = DockStyle.Fill };
		private readonly TextBox pathTextBox = new TextBox { Dock = DockStyle.Fill };
		private readonly CheckBox useHttpsCheckBox = new CheckBox { Text = "Use HTTPS", AutoSize = true };
		private readonly CleanupConfigControl cleanupConfigControl = new CleanupConfigControl { Dock = DockStyle.Fill };
		private AzureStorageConfiguration _configuration;

		public AzureStorageConfigurationControl()
		{
			// Labels sit in an auto-sized first column and the inputs fill the rest; the cleanup
			// control spans both columns.
			var table = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2 };
			table.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
			table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
			table.Controls.Add(new Label { Text = "Account name:", AutoSize = true }, 0, 0);
			table.Controls.Add(accountNameTextBox, 1, 0);
			table.Controls.Add(new Label { Text = "Access key:", AutoSize = true }, 0, 1);
			table.Controls.Add(accessKeyTextBox, 1, 1);
			table.Controls.Add(new Label { Text = "Container:", AutoSize = true }, 0, 2);
			table.Controls.Add(containerNameTextBox, 1, 2);
			table.Controls.Add(new Label { Text = "Path:", AutoSize = true }, 0, 3);
			table.Controls.Add(pathTextBox, 1, 3);
			table.Controls.Add(useHttpsCheckBox, 1, 4);
			table.Controls.Add(cleanupConfigControl, 0, 5);
			table.SetColumnSpan(cleanupConfigControl, 2);
			Controls.Add(table);
		}

		public IDestinationConfiguration Configuration
		{
			get { return _configuration; }
			set
			{
				// Bindings are cleared before the new value is taken, so edits no longer reach the
				// previous configuration.
				foreach (Control box in new Control[] { accountNameTextBox, accessKeyTextBox, containerNameTextBox, pathTextBox, useHttpsCheckBox })
					box.DataBindings.Clear();
				// A configuration of another type is treated like null: there is no Destination,
				// and every field stays unbound.
				_configuration = value as AzureStorageConfiguration;
				Destination = _configuration != null ? _configuration.CreateDestination() : null;
				if (_configuration == null) return;
				accountNameTextBox.DataBindings.Add("Text", _configuration, "AccountName", false, DataSourceUpdateMode.OnPropertyChanged);
				accessKeyTextBox.DataBindings.Add("Text", _configuration, "AccessKey", false, DataSourceUpdateMode.OnPropertyChanged);
				containerNameTextBox.DataBindings.Add("Text", _configuration, "ContainerName", false, DataSourceUpdateMode.OnPropertyChanged);
				pathTextBox.DataBindings.Add("Text", _configuration, "Path", false, DataSourceUpdateMode.OnPropertyChanged);
				useHttpsCheckBox.DataBindings.Add("Checked", _configuration, "UseHttps", false, DataSourceUpdateMode.OnPropertyChanged);
				// The cleanup control gets the configuration's KeepInfo object to edit.
				cleanupConfigControl.KeepInfo = _configuration.KeepInfo;
			}
		}

		public IBackupDestination Destination { get; private set; }

		public void UpdateConfiguration()
		{
			// Each binding writes its control's value once more, so the configuration holds what
			// is on screen before the check.
			foreach (Control box in new Control[] { accountNameTextBox, accessKeyTextBox, containerNameTextBox, pathTextBox, useHttpsCheckBox })
				foreach (Binding binding in box.DataBindings)
					binding.WriteValue();
			// The check runs on the Destination created when Configuration was set, and its
			// exceptions reach the caller.
			Destination.Consistency.CheckConsistency();
		}

		/// <summary>
		/// Stored for the host; nothing in this control reads it.
		/// </summary>
		public int LicenseLevel { get; set; }
	}
}
