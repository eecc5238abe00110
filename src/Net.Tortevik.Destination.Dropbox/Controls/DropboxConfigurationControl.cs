using System;
using System.Windows.Forms;
using Net.Tortevik.Destination.CommonControls.Configuration;
using Net.Tortevik.Destination.Core;
using Net.Tortevik.Destination.Dropbox.Resources;
using Net.Tortevik.Destination.Utils;

namespace Net.Tortevik.Destination.Dropbox.Controls
{
    /// <summary>
    /// The Dropbox settings view: the sign-in prompt while the account is not signed in, its
    /// profile and folder after, and the cleanup settings.
    /// </summary>
    public class DropboxConfigurationControl : UserControl, IConfigurationControl
    {
        private readonly Panel configurationPanel = new Panel { Dock = DockStyle.Fill, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink };
        private readonly CleanupConfigControl cleanupConfigControl1 = new CleanupConfigControl { Anchor = AnchorStyles.Left };

        public DropboxConfigurationControl()
        {
            var mainTablePanel = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 1, AutoSize = true };
            mainTablePanel.Controls.Add(configurationPanel, 0, 0);
            mainTablePanel.Controls.Add(cleanupConfigControl1, 0, 1);
            Controls.Add(mainTablePanel);
        }

        #region IConfigurationControl implementation

        private IDestinationConfiguration _configuration;
        private IBackupDestination _destination;

        public IDestinationConfiguration Configuration
        {
            get { return _configuration; }
            // Each new configuration gets a fresh destination, which picks the sign-in or the
            // profile view.
            set
            {
                if (_configuration != value)
                {
                    if (_configuration != null)
                    {
                        UnbindConfiguration();
                    }

                    _configuration = value;
                    if (_configuration != null)
                    {
                        var dc = _configuration as DropboxDestinationConfiguration;
                        BindConfiguration(dc);

                        Destination = dc.CreateDestination();
                    }
                    else
                    {
                        Destination = null;
                    }
                }
            }
        }

        public IBackupDestination Destination
        {
            get { return _destination; }
            set
            {
                if (_destination != value)
                {
                    _destination = value;
                    if (_destination != null)
                    {
                        InitializeDestinationView(_destination as DropboxDestination);
                    }
                }
            }
        }

        /// <summary>
        /// The profile view is shown once the account is signed in; a destination already shown
        /// there has its profile loaded again, as after a new sign-in.
        /// </summary>
        private void InitializeDestinationView(DropboxDestination destination)
        {
            var info = destination.Configuration.ConfigurationInfo as DropboxConfigurationInfo;

            if (info.IsAuthorized())
            {
                if (ProfileControl.Destination != destination)
                    ProfileControl.Destination = destination;
                else
                    ProfileControl.UpdateProfileAsync();
                ConfigurationControl = ProfileControl;
            }
            else
            {
                ConfigurationControl = AuthorizeControl;
                AuthorizeControl.UpdateData();
            }
        }

        /// <summary>
        /// The folder box writes the path on every keystroke, so there is nothing left to write.
        /// </summary>
        public void UpdateConfiguration()
        {
        }

        public int LicenseLevel { get; set; }

        #endregion

        #region Configuration

        private void BindConfiguration(DropboxDestinationConfiguration configuration)
        {
            cleanupConfigControl1.KeepInfo = configuration.KeepInfo;
        }

        private void UnbindConfiguration()
        {
            cleanupConfigControl1.KeepInfo = null;
        }

        #endregion

        #region Views

        private Control _configurationControl;

        protected Control ConfigurationControl
        {
            get { return _configurationControl; }
            set
            {
                if (_configurationControl != value)
                {
                    SuspendLayout();
                    if (_configurationControl != null)
                        configurationPanel.Controls.Remove(_configurationControl);

                    _configurationControl = value;

                    if (_configurationControl != null)
                        configurationPanel.Controls.Add(_configurationControl);
                    ResumeLayout();
                }
            }
        }

        private AuthorizeControl _authorizeControl;

        /// <summary>
        /// Created once, so its handler is subscribed only once; the job description is read on
        /// each call and always reflects the current Destination.
        /// </summary>
        protected AuthorizeControl AuthorizeControl
        {
            get
            {
                if (_authorizeControl == null)
                {
                    _authorizeControl = new AuthorizeControl
                    {
                        OnGetJobDescription = () => Destination == null ? null : Destination.Configuration.JobDescription
                    };

                    _authorizeControl.AppAuthorization += OnAppAuthorization;
                }

                return _authorizeControl;
            }
        }

        private ProfileControl _profileControl;

        protected ProfileControl ProfileControl
        {
            get
            {
                if (_profileControl == null)
                {
                    _profileControl = new ProfileControl();
                    _profileControl.AppAuthorization += OnAppAuthorization;
                }

                return _profileControl;
            }
        }

        /// <summary>
        /// The token is saved and announced, and only then is the view rebuilt, so the view sees
        /// the signed-in state.
        /// </summary>
        private void OnAppAuthorization(object sender, AppAuthorizationEventArgs e)
        {
            if (e.Error != null)
            {
                MessageBox.Show(e.Error.GetFullMessage(), LocalStrings.ErrorCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            else
            {
                try
                {
                    var config = Configuration as DropboxDestinationConfiguration;

                    config.Auth2Token = e.AccessToken;
                    config.RaiseInitializeAuthorization(EventArgs.Empty);

                    InitializeDestinationView(Destination as DropboxDestination);
                }
                catch (Exception exception)
                {
                    // Any failure leaves the current view in place and is only reported.
                    MessageBox.Show(exception.Message, LocalStrings.ErrorCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        #endregion
    }
}
