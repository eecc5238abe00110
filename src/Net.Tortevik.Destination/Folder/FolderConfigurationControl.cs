using System.Windows.Forms;
using Net.Tortevik.Destination.CommonControls.Configuration;
using Net.Tortevik.Destination.Core;

namespace Net.Tortevik.Destination.Folder
{
    /// <summary>
    /// The Folder settings view: path, user name and password of the folder, and the cleanup
    /// settings, bound to the configuration it is given.
    /// </summary>
    public class FolderConfigurationControl : UserControl, IConfigurationControl
    {
        private readonly TextBox pathTextBox = new TextBox { Dock = DockStyle.Fill };
        private readonly TextBox userNameTextBox = new TextBox { Dock = DockStyle.Fill };
        private readonly TextBox passwordTextBox = new TextBox { Dock = DockStyle.Fill, UseSystemPasswordChar = true };
        private readonly CleanupConfigControl cleanupConfigControl = new CleanupConfigControl { Dock = DockStyle.Fill };
        private FolderDestinationConfiguration _configuration;

        public FolderConfigurationControl()
        {
            var table = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2 };
            table.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            table.Controls.Add(new Label { Text = "Folder:", AutoSize = true }, 0, 0);
            table.Controls.Add(pathTextBox, 1, 0);
            table.Controls.Add(new Label { Text = "User name:", AutoSize = true }, 0, 1);
            table.Controls.Add(userNameTextBox, 1, 1);
            table.Controls.Add(new Label { Text = "Password:", AutoSize = true }, 0, 2);
            table.Controls.Add(passwordTextBox, 1, 2);
            table.Controls.Add(cleanupConfigControl, 0, 3);
            table.SetColumnSpan(cleanupConfigControl, 2);
            Controls.Add(table);
        }

        public IDestinationConfiguration Configuration
        {
            get { return _configuration; }
            set
            {
                // Old bindings are cleared first, so the boxes never stay bound to the previous
                // configuration.
                foreach (var box in new[] { pathTextBox, userNameTextBox, passwordTextBox })
                    box.DataBindings.Clear();
                // A configuration of another type counts as null: the boxes stay unbound and
                // Destination becomes null.
                _configuration = value as FolderDestinationConfiguration;
                Destination = _configuration != null ? _configuration.CreateDestination() : null;
                if (_configuration == null) return;
                // OnPropertyChanged writes each keystroke into the configuration at once.
                pathTextBox.DataBindings.Add("Text", _configuration, "Path", false, DataSourceUpdateMode.OnPropertyChanged);
                userNameTextBox.DataBindings.Add("Text", _configuration, "UserName", false, DataSourceUpdateMode.OnPropertyChanged);
                passwordTextBox.DataBindings.Add("Text", _configuration, "Password", false, DataSourceUpdateMode.OnPropertyChanged);
                // The cleanup settings are handed over by assignment, not bound like the text
                // boxes.
                cleanupConfigControl.KeepInfo = _configuration.KeepInfo;
            }
        }

        public IBackupDestination Destination { get; private set; }

        public void UpdateConfiguration()
        {
            // Writes every box's value once more before the check, so the configuration holds what
            // is shown.
            foreach (var box in new[] { pathTextBox, userNameTextBox, passwordTextBox })
                foreach (Binding binding in box.DataBindings)
                    binding.WriteValue();
            // Needs a folder configuration to have been set; Destination is null otherwise.
            Destination.Consistency.CheckConsistency();
        }

        public int LicenseLevel { get; set; }
    }
}
