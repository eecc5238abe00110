using System;
using System.Windows.Forms;
using Net.Tortevik.Destination.Boxcom.Resources;
using Net.Tortevik.Destination.CommonControls.Configuration;
using Net.Tortevik.Destination.Core;
using Net.Tortevik.Destination.Utils;

namespace Net.Tortevik.Destination.Boxcom.Controls
{
    /// <summary>
    /// The Box settings view: the account and folder (SettingsControl) and the cleanup settings,
    /// bound to the configuration it is given.
    /// </summary>
    public class BoxcomConfigurationControl : UserControl, IConfigurationControl
    {
        private readonly SettingsControl settingsControl = new SettingsControl { Dock = DockStyle.Fill };
        private readonly CleanupConfigControl cleanupConfigControl = new CleanupConfigControl { Dock = DockStyle.Fill };
        private BoxcomDestinationConfiguration _configuration;

        public BoxcomConfigurationControl()
        {
            var table = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 1 };
            table.Controls.Add(settingsControl, 0, 0);
            table.Controls.Add(cleanupConfigControl, 0, 1);
            Controls.Add(table);

            settingsControl.RequestAuthorization += OnRequestAuthorization;
            settingsControl.AppAuthorization += OnAppAuthorization;
        }

        public IDestinationConfiguration Configuration
        {
            get { return _configuration; }
            set
            {
                _configuration = value as BoxcomDestinationConfiguration;
                Destination = _configuration != null ? _configuration.CreateDestination() : null;
                settingsControl.Destination = Destination as BoxcomDestination;
                cleanupConfigControl.KeepInfo = _configuration != null ? _configuration.KeepInfo : null;
                // The account is looked up only when a token is stored.
                if (_configuration != null && ((BoxcomConfigurationInfo)_configuration.ConfigurationInfo).IsAuthorized())
                {
                    settingsControl.UpdateViewAsync();
                }
            }
        }

        public IBackupDestination Destination { get; private set; }

        /// <summary>
        /// The path box writes Path on every change, so nothing is left to write here.
        /// </summary>
        public void UpdateConfiguration()
        {
        }

        public int LicenseLevel { get; set; }

        /// <summary>
        /// Shows the wait cursor while authorization runs; OnAppAuthorization clears it.
        /// </summary>
        private void OnRequestAuthorization(object sender, EventArgs e)
        {
            UseWaitCursor = true;
        }

        private void OnAppAuthorization(object sender, AppAuthorizationEventArgs e)
        {
            UseWaitCursor = false;

            if (e.Error != null)
            {
                MessageBox.Show(e.Error.GetFullMessage(), LocalStrings.ErrorCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            else
            {
                try
                {
                    // The token is saved and announced, then handed to the connection, and only
                    // then is the account shown, so the view reads the new sign-in.
                    var authToken = _configuration.SaveAuthToken(e.AccessToken);
                    _configuration.RaiseInitializeAuthorization(EventArgs.Empty);

                    (Destination.Connection as BoxcomDestinationConnection).SetAuthToken(authToken);

                    settingsControl.UpdateViewAsync();
                }
                catch (Exception exception)
                {
                    MessageBox.Show(exception.Message, LocalStrings.ErrorCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }
    }
}
