using System.Windows.Forms;
using Net.Tortevik.Destination.CommonControls.Configuration;
using Net.Tortevik.Destination.Core;

namespace Net.Tortevik.Destination.FTP
{
    /// <summary>
    /// The FTP settings view: server address, port, path, user name, password, protocol and data
    /// connection of the server, and the cleanup settings, bound to the configuration it is given.
    /// </summary>
    public class FtpConfigurationControl : UserControl, IConfigurationControl
    {
        private readonly TextBox uriTextBox = new TextBox { Dock = DockStyle.Fill };
        private readonly NumericUpDown portUpDown = new NumericUpDown { Dock = DockStyle.Fill, Maximum = 65535 };
        private readonly TextBox pathTextBox = new TextBox { Dock = DockStyle.Fill };
        private readonly TextBox userNameTextBox = new TextBox { Dock = DockStyle.Fill };
        private readonly TextBox passwordTextBox = new TextBox { Dock = DockStyle.Fill, UseSystemPasswordChar = true };
        private readonly ComboBox protocolComboBox = new ComboBox { Dock = DockStyle.Fill, DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly ComboBox dataConnectionComboBox = new ComboBox { Dock = DockStyle.Fill, DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly CleanupConfigControl cleanupConfigControl = new CleanupConfigControl { Dock = DockStyle.Fill };
        private FtpDestinationConfiguration _configuration;

        public FtpConfigurationControl()
        {
            protocolComboBox.DisplayMember = "Value";
            protocolComboBox.ValueMember = "Key";
            protocolComboBox.DataSource = FtpProtocols.Protocols;
            dataConnectionComboBox.DisplayMember = "Value";
            dataConnectionComboBox.ValueMember = "Key";
            dataConnectionComboBox.DataSource = FtpDataConnections.DataConnections;

            var table = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2 };
            table.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            table.Controls.Add(new Label { Text = "Server:", AutoSize = true }, 0, 0);
            table.Controls.Add(uriTextBox, 1, 0);
            table.Controls.Add(new Label { Text = "Port:", AutoSize = true }, 0, 1);
            table.Controls.Add(portUpDown, 1, 1);
            table.Controls.Add(new Label { Text = "Path:", AutoSize = true }, 0, 2);
            table.Controls.Add(pathTextBox, 1, 2);
            table.Controls.Add(new Label { Text = "User name:", AutoSize = true }, 0, 3);
            table.Controls.Add(userNameTextBox, 1, 3);
            table.Controls.Add(new Label { Text = "Password:", AutoSize = true }, 0, 4);
            table.Controls.Add(passwordTextBox, 1, 4);
            table.Controls.Add(new Label { Text = "Protocol:", AutoSize = true }, 0, 5);
            table.Controls.Add(protocolComboBox, 1, 5);
            table.Controls.Add(new Label { Text = "Data connection:", AutoSize = true }, 0, 6);
            table.Controls.Add(dataConnectionComboBox, 1, 6);
            table.Controls.Add(cleanupConfigControl, 0, 7);
            table.SetColumnSpan(cleanupConfigControl, 2);
            Controls.Add(table);
        }

        private Control[] BoundControls
        {
            get { return new Control[] { uriTextBox, portUpDown, pathTextBox, userNameTextBox, passwordTextBox, protocolComboBox, dataConnectionComboBox }; }
        }

        public IDestinationConfiguration Configuration
        {
            get { return _configuration; }
            set
            {
                foreach (var control in BoundControls)
                    control.DataBindings.Clear();
                _configuration = value as FtpDestinationConfiguration;
                Destination = _configuration != null ? _configuration.CreateDestination() : null;
                if (_configuration == null) return;
                uriTextBox.DataBindings.Add("Text", _configuration, "Uri", false, DataSourceUpdateMode.OnPropertyChanged);
                portUpDown.DataBindings.Add("Value", _configuration, "Port", false, DataSourceUpdateMode.OnPropertyChanged);
                pathTextBox.DataBindings.Add("Text", _configuration, "Path", false, DataSourceUpdateMode.OnPropertyChanged);
                userNameTextBox.DataBindings.Add("Text", _configuration, "UserName", false, DataSourceUpdateMode.OnPropertyChanged);
                passwordTextBox.DataBindings.Add("Text", _configuration, "Password", false, DataSourceUpdateMode.OnPropertyChanged);
                protocolComboBox.DataBindings.Add("SelectedValue", _configuration, "Protocol", false, DataSourceUpdateMode.OnPropertyChanged);
                dataConnectionComboBox.DataBindings.Add("SelectedValue", _configuration, "DataConnection", false, DataSourceUpdateMode.OnPropertyChanged);
                cleanupConfigControl.KeepInfo = _configuration.KeepInfo;
            }
        }

        public IBackupDestination Destination { get; private set; }

        public void UpdateConfiguration()
        {
            foreach (var control in BoundControls)
                foreach (Binding binding in control.DataBindings)
                    binding.WriteValue();
            Destination.Consistency.CheckConsistency();
        }

        public int LicenseLevel { get; set; }
    }
}
