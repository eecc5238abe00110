/*
 * Hosts the SkyDrive destination settings UI. Setting Configuration binds its KeepInfo to the
 * cleanup control and creates a Destination. Setting Destination then picks the inner view placed
 * beside the logo: the shared SettingsControl when the configuration is authorized, otherwise the
 * AuthControl. Both inner views raise the same two events. RequestAuthorization swaps the logo for
 * a progress image. AppAuthorization restores the logo and, on success, saves the token and hands
 * the resulting auth info to the destination's connection. It then re-runs view selection so the
 * settings view replaces the auth view.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Net.Tortevik.Destination.Core;
using Net.Tortevik.Destination.SkyDrive.Properties;
using Net.Tortevik.Destination.Utils;

namespace Net.Tortevik.Destination.SkyDrive.Controls
{
    public partial class SkyDriveConfigurationControl : UserControl, IConfigurationControl
    {
        public SkyDriveConfigurationControl()
        {
            InitializeComponent();
        }

        #region IConfigurationControl implementation

        private IDestinationConfiguration _configuration;
        private IBackupDestination _destination;

        public IDestinationConfiguration Configuration
        {
            get { return _configuration; }
            set
            {
                // Re-assigning the same instance does nothing, so no new Destination is created.
                if (_configuration != value)
                {
                    if (_configuration != null)
                    {
                        UnbindConfiguration();
                    }

                    _configuration = value;
                    if (_configuration != null)
                    {
                        // The configuration is used as a SkyDriveDestinationConfiguration: its
                        // KeepInfo is bound first, then a fresh destination is created, and
                        // assigning that destination selects the view.
                        var sdc = _configuration as SkyDriveDestinationConfiguration;
                        BindConfiguration(sdc);

                        Destination = sdc.CreateDestination();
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
                // Assigning a different, non-null destination immediately chooses between the
                // settings and auth views.
                if (_destination != value)
                {
                    if (_destination != null)
                    {
                        DropDestination();
                    }

                    _destination = value;
                    if (_destination != null)
                    {
                        var sdd = _destination as SkyDriveDestination;
                        SetDestination(sdd);
                    }
                }
            }
        }

        private void SetDestination(SkyDriveDestination destination)
        {
            InitializeDestinationView(destination);
        }

        private void DropDestination()
        {
        }

        /// <summary>
        /// Re-runs view selection for the current Destination; does nothing when there is no
        /// SkyDrive destination.
        /// </summary>
        private void InitializeDestinationView()
        {
            var sdd = Destination as SkyDriveDestination;
            if (sdd != null)
            {
                InitializeDestinationView(sdd);
            }
        }

        private void InitializeDestinationView(SkyDriveDestination destination)
        {
            var info = destination.Configuration.ConfigurationInfo as SkyDriveConfigurationInfo;

            // IsAuthorized decides the view; the settings control gets the destination before
            // UpdateViewAsync, so it refreshes against that destination.
            if (info.IsAuthorized())
            {
                ConfigurationControl = SettingsControl;
                SettingsControl.Destination = destination;
                SettingsControl.UpdateViewAsync();
            }
            else
                ConfigurationControl = AuthControl;
        }

        public void UpdateConfiguration()
        {
            var sdConfiguration = Configuration as SkyDriveDestinationConfiguration;

            // Normalizes the stored path: outer separators are trimmed, empty segments dropped,
            // and the rest joined with the first separator character. If that character is '/',
            // "/a//b/" becomes "a/b". DefaultIfEmpty keeps Aggregate from throwing when every
            // segment is empty, so "///" becomes an empty path.
            if (!string.IsNullOrEmpty(sdConfiguration.Path))
            {
                var destinationFiles = Destination.Files as SkyDriveDestinationFiles;
                var path = sdConfiguration.Path.Trim(destinationFiles.PathSeparator);
                sdConfiguration.Path = path.Split(destinationFiles.PathSeparator)
                    .Where(x => !string.IsNullOrEmpty(x))
                    .DefaultIfEmpty(string.Empty)
                    .Aggregate((s, s1) => s + destinationFiles.PathSeparator[0] + s1);
            }
        }

        public int LicenseLevel { get; set; }

        #endregion

        #region Configuration

        private void BindConfiguration(SkyDriveDestinationConfiguration configuration)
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
                    // SuspendLayout and ResumeLayout wrap the swap so the panel lays out once; the
                    // new view goes into column 1, row 0, beside the logo in column 0.
                    SuspendLayout();
                    if (_configurationControl != null)
                        configurationTablePanel.Controls.Remove(_configurationControl);

                    _configurationControl = value;

                    if (_configurationControl != null)
                        configurationTablePanel.Controls.Add(_configurationControl, 1, 0);
                    ResumeLayout();
                }
            }
        }

        private AuthControl _authControl;

        protected AuthControl AuthControl
        {
            get
            {
                if (_authControl == null)
                {
                    // Created on first use and kept; the job description is read through the
                    // callback when needed and is null while there is no Destination.
                    _authControl = new AuthControl
                    {
                        OnGetJobDescription = () => Destination == null ? null : Destination.Configuration.JobDescription
                    };

                    _authControl.RequestAuthorization += OnRequestAuthorization;
                    _authControl.AppAuthorization += OnAppAuthorization;
                }

                return _authControl;
            }
        }

        private SettingsControl _settingsControl;

        /// <summary>
        /// Created once; InitializeDestinationView hands it each new Destination.
        /// </summary>
        protected SettingsControl SettingsControl
        {
            get
            {
                if (_settingsControl == null)
                {
                    _settingsControl = new SettingsControl
                    {
                        Destination = Destination as SkyDriveDestination
                    };

                    // Both inner views are wired to the same two handlers, so the logo switching
                    // and token saving are shared.
                    _settingsControl.RequestAuthorization += OnRequestAuthorization;
                    _settingsControl.AppAuthorization += OnAppAuthorization;
                }

                return _settingsControl;
            }
        }

        private void OnRequestAuthorization(object sender, EventArgs e)
        {
            // Shows the progress image while authorization runs; OnAppAuthorization puts the logo
            // back.
            logoPictureBox.Image = Properties.Resources.progress_transparent;
        }

        private void OnAppAuthorization(object sender, AppAuthorizationEventArgs e)
        {
            logoPictureBox.Image = Properties.Resources.skydrive_100;
            
            // An error from the authorization flow is only shown; nothing is saved and the current
            // view stays.
            if (e.Error != null)
            {
                MessageBox.Show(e.Error.GetFullMessage(), Resources.LocalStrings.ErrorCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            else
            {
                try
                {
                    var config = Configuration as SkyDriveDestinationConfiguration;

                    // Order matters here. The token is saved into the configuration, the
                    // configuration's authorization event is raised, and the returned auth info
                    // goes to the connection. Only then is the view re-selected, so an authorized
                    // configuration now shows the settings view.
                    var authInfo = config.SaveAuthInfo(e.AccessToken);
                    config.RaiseInitializeAuthorization(EventArgs.Empty);

                    (Destination.Connection as SkyDriveDestinationConnection).SetAuthInfo(authInfo);

                    InitializeDestinationView();
                }
                catch (Exception exception)
                {
                    // Any failure along that path is shown in a message box rather than escaping
                    // the event handler.
                    MessageBox.Show(exception.Message, Resources.LocalStrings.ErrorCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        #endregion
    }
}
