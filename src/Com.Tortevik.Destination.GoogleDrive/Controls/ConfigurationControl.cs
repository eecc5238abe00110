/*
 * Shows the signed-in account and edits the destination's folder path, while "Change account..."
 * raises AppAuthorization so the subscriber can sign in again. Assigning Destination rewires the
 * view: the account label follows the destination's Text changes, and the path box is bound
 * two-way to the configuration's Path.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Com.Tortevik.Destination.GoogleDrive.Controls
{
	/// <summary>
	/// Shown once Google Drive is authorized: the account and folder the destination shows, the
	/// folder path on the drive, and "Change account..." to authorize again.
	/// </summary>
	public class ConfigurationControl : UserControl
	{
		private readonly Label accountLabel = new Label { AutoSize = true, Name = "accountLabel" };
		private readonly TextBox pathTextBox = new TextBox { Width = 220, Name = "pathTextBox" };
		private GoogleDriveDestination _destination;

		public ConfigurationControl()
		{
			var changeButton = new Button { Text = "Change account...", AutoSize = true, Name = "changeAccountButton" };
			changeButton.Click += (sender, e) => RaiseAppAuthorization(EventArgs.Empty);
			var table = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink };
			table.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
			table.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
			table.Controls.Add(accountLabel, 0, 0);
			table.SetColumnSpan(accountLabel, 2);
			table.Controls.Add(new Label { Text = "Folder:", AutoSize = true }, 0, 1);
			table.Controls.Add(pathTextBox, 1, 1);
			table.Controls.Add(changeButton, 0, 2);
			table.SetColumnSpan(changeButton, 2);
			Controls.Add(table);
			AutoSize = true;
			AutoSizeMode = AutoSizeMode.GrowAndShrink;
		}

		public event EventHandler<EventArgs> AppAuthorization;

		protected void RaiseAppAuthorization(EventArgs e)
		{
			var handler = AppAuthorization;
			if (handler != null) handler(this, e);
		}

		internal GoogleDriveDestination Destination
		{
			get { return _destination; }
			set
			{
				// The old destination is unhooked and the old binding removed first, so a replaced
				// destination no longer updates the label or receives typed paths; null leaves the
				// control unbound.
				if (_destination != null)
				{
					_destination.PropertyChanged -= OnDestinationPropertyChanged;
				}
				pathTextBox.DataBindings.Clear();
				_destination = value;
				if (_destination == null) return;
				_destination.PropertyChanged += OnDestinationPropertyChanged;
				accountLabel.Text = _destination.Text;
				// OnPropertyChanged writes Path on every keystroke, not only when the box is left.
				pathTextBox.DataBindings.Add("Text", _destination.Configuration, "Path", false, DataSourceUpdateMode.OnPropertyChanged);
			}
		}

		/// <summary>
		/// The destination's Text (account and folder) is computed in the background and shown once it
		/// changes.
		/// </summary>
		private void OnDestinationPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName != "Text") return;
			// The field is read once, so the label shows the Text of one destination even if
			// Destination is reassigned meanwhile.
			var destination = _destination;
			if (destination == null) return;
			// The event can arrive on a background thread; the label is then updated on the UI
			// thread through BeginInvoke, without waiting.
			if (InvokeRequired)
			{
				BeginInvoke((Action)(() => accountLabel.Text = destination.Text));
			}
			else
			{
				accountLabel.Text = destination.Text;
			}
		}
	}
}
