/*
 * Settings panel for a SkyDrive destination that binds the folder path box to the destination's
 * configuration and shows the signed-in user's name, which it fetches on a worker thread. The
 * change link starts the shared sign-in flow, disables itself while a code is exchanged and
 * forwards both steps as this control's own events.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Net.Tortevik.Destination.SkyDrive.Business;
using Net.Tortevik.Destination.SkyDrive.Resources;
using Net.Tortevik.Destination.CommonControls.Components;
using Net.Tortevik.Destination.Utils;

namespace Net.Tortevik.Destination.SkyDrive.Controls
{
    public partial class SettingsControl : UserControl
    {
        /// <summary>
        /// Both fields change together through the Destination setter; _configuration is the object
        /// the path box is currently bound to.
        /// </summary>
        private SkyDriveDestination _destination;
        private SkyDriveDestinationConfiguration _configuration;

        public SettingsControl()
        {
            InitializeComponent();
        }

        public SkyDriveDestination Destination
        {
            get
            {
                return _destination;
            }
            set
            {
                if (_destination != value)
                {
                    _destination = value;
                    // A configuration that is not a SkyDriveDestinationConfiguration becomes null
                    // here, so nothing gets bound.
                    Configuration = _destination == null ? null : _destination.Configuration as SkyDriveDestinationConfiguration;
                }
            }
        }

        protected SkyDriveDestinationConfiguration Configuration
        {
            get
            {
                return _configuration;
            }
            private set
            {
                if (_configuration != value)
                {
                    if (_configuration != null)
                    {
                        // Old bindings go first, since adding a second Text binding to the same
                        // box would throw.
                        DropConfiguration();
                    }
                    _configuration = value;
                    if (_configuration != null)
                    {
                        SetConfiguration(_configuration);
                    }
                }
            }
        }

        private void SetConfiguration(SkyDriveDestinationConfiguration configuration)
        {
            // OnPropertyChanged writes each keystroke to Path at once rather than when the box
            // loses focus; with formatting off, the text is copied as is.
            pathTextBox.DataBindings.Add("Text", configuration, "Path", false, DataSourceUpdateMode.OnPropertyChanged);
        }

        private void DropConfiguration()
        {
            pathTextBox.DataBindings.Clear();
        }

        public event EventHandler<EventArgs> RequestAuthorization;

        private void RaiseRequestAuthorization()
        {
            // Runs on the UI thread after a code is entered; disabling the link stops a second
            // sign-in from starting while the exchange is pending.
            Invoke(new Action(() => authorizationLinkLabel.Enabled = false));

            var handle = RequestAuthorization;
            if (handle != null)
            {
                handle(this, EventArgs.Empty);
            }
        }

        public event EventHandler<AppAuthorizationEventArgs> AppAuthorization;

        protected void RaiseAppAuthorization(AppAuthorizationEventArgs e)
        {
            // Re-enabled whether the exchange succeeded or failed, because this runs for both the
            // token and the error.
            Invoke(new Action(() => authorizationLinkLabel.Enabled = true));

            var handle = AppAuthorization;
            if (handle != null)
            {
                handle(this, e);
            }
        }

        private void AuthorizationLinkLabelLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            OpenAuthorization.DoAuthorization(this, RaiseRequestAuthorization, RaiseAppAuthorization);
        }


        public void UpdateViewAsync()
        {
            if (Destination != null)
            {
                // If ConfigurationInfo is not a SkyDriveConfigurationInfo, info is null and the
                // call below throws inside the worker, so it is shown as an error like any other.
                var info = Destination.Configuration.ConfigurationInfo as SkyDriveConfigurationInfo;

                var worker = new BackgroundWorker();
                worker.DoWork += (sender, args) =>
                {
                    try
                    {
                        // Exceptions are stored as the Result instead of escaping the worker, so
                        // args.Error stays null and the completed handler decides by the Result's
                        // type.
                        args.Result = info.GetUserInfo();
                    }
                    catch (Exception ex)
                    {
                        args.Result = ex;
                    }
                };
                worker.RunWorkerCompleted += (sender, args) =>
                {
                    if (args.Result is Exception)
                    {
                        var exception = args.Result as Exception;
                        var errorMessage = ExceptionTool.GetFullMessage(exception);

                        try
                        {
                            // The control may be closed while the user info is fetched; these
                            // checks and the empty catch keep a late result from failing on a
                            // disposed control.
                            if (!IsDisposed && !Disposing && IsHandleCreated)
                            {
                                Invoke(new Action(() =>
                                {
                                    errorIcon.TooltipText = errorMessage;
                                    errorIcon.Visible = true;
                                    userLabel.Text = LocalStrings.ErrorMessage;
                                }));
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                    else if (args.Result is SkyDriveUserInfo)
                    {
                        // A Result of any other type, such as null, matches neither branch and
                        // leaves the progress text showing.
                        var userInfo = args.Result as SkyDriveUserInfo;

                        try
                        {
                            if (!IsDisposed && !Disposing && IsHandleCreated)
                            {
                                Invoke(new Action(() =>
                                {
                                    errorIcon.Visible = false;
                                    errorIcon.TooltipText = string.Empty;
                                    userLabel.Text = userInfo.Name;
                                }));
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                };
                
                // Set before the worker starts, so the progress text is shown until the completed
                // handler replaces it.
                userLabel.Text = LocalStrings.ConnectionProgressMessage;
                worker.RunWorkerAsync();
            }
        }
    }
}
