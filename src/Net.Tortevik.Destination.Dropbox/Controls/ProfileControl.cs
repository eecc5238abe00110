/*
 * Shows the Dropbox account name and email for an assigned destination and two-way binds the
 * folder text box to the configuration's Path. Assigning Destination unbinds the previous one,
 * then starts a background refresh and binds the new one. The refresh runs on a BackgroundWorker
 * that may exchange a stored OAuth1 token for an OAuth2 token and reads the profile from the
 * configuration info. On completion it shows either the results or an error icon, and posts the
 * addition or removal of one shared consistency message. The change link starts authorization and
 * raises AppAuthorization.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Net.Tortevik.Destination.Core;
using Net.Tortevik.Destination.Dropbox.Business;
using Net.Tortevik.Destination.Dropbox.Resources;
using Net.Tortevik.Destination.Utils;
using Spring.Social.Dropbox.Api;
using Spring.Social.Dropbox.Api.Impl;

namespace Net.Tortevik.Destination.Dropbox.Controls
{
    ///<summary>Profile settings page.
    ///</summary>
    public partial class ProfileControl : UserControl
    {
        ///<summary>
        ///</summary>
        internal const string AuthErrorConsistencyKey = "auth:error:local";

        /// <summary>
        /// Null until a destination is assigned.
        /// </summary>
        private DropboxDestination _destination;

        /// <summary>
        /// A single instance is reused by every refresh, so the add and remove posts refer to the
        /// same keyed entry. Only its Text changes between refreshes.
        /// </summary>
        private readonly IConsistencyMessage _authMessage;

        public ProfileControl()
        {
            InitializeComponent();
            // Created with empty text; each refresh overwrites Text before posting.
            _authMessage = new DefaultConsistencyMessage(AuthErrorConsistencyKey, ConsistencyType.Local, string.Empty, 0);
        }

        private void ProfileControlLoad(object sender, EventArgs e)
        {
        }

        ///<summary>Gets or sets destination object.
        ///</summary>
        internal DropboxDestination Destination
        {
            get
            {
                return _destination;
            }
            set
            {
                // Re-assigning the same instance does nothing, so no second binding or refresh
                // occurs.
                if (_destination == value) return;
                // The old bindings are cleared first because adding a second binding for the same
                // "Text" property makes WinForms throw.
                if (_destination != null) DropDestination(_destination);
                _destination = value;
                if (_destination != null) SetDestination(_destination);
            }
        }

        ///<summary>Sets destination for profile control.
        ///</summary>
        ///<param name="destination"></param>
        private void SetDestination(DropboxDestination destination)
        {
            // The refresh starts before binding. OnPropertyChanged writes Path to the
            // configuration on every keystroke, not only on validation.
            UpdateProfileAsync(destination);
            folderNameTextBox.DataBindings.Add("Text", destination.Configuration, "Path", false, DataSourceUpdateMode.OnPropertyChanged);
        }

        ///<summary>Removes destination settings from profile control.
        ///</summary>
        ///<param name="destination"></param>
        private void DropDestination(DropboxDestination destination)
        {
            folderNameTextBox.DataBindings.Clear();
        }

        ///<summary>Evaluates account text to display.
        ///</summary>
        ///<param name="destination"></param>
        ///<returns></returns>
        private string EvaluateAccountText(DropboxDestination destination)
        {
            if (destination != null)
            {
                var dropboxDestinationConfiguration = destination.Configuration as DropboxDestinationConfiguration;
                // When no OAuth2 access token exists, a template is built from the app key and
                // secret and the stored OAuth1 token and secret, and the exchanged token is saved
                // into the configuration. This runs on the worker thread, and any exception
                // reaches the DoWork catch.
                if (dropboxDestinationConfiguration.Auth2Token == null || string.IsNullOrEmpty(dropboxDestinationConfiguration.Auth2Token.AccessToken))
                {
                    var template = new DropboxTemplate(AppData.GetAppKey(), AppData.GetAppSecret(), dropboxDestinationConfiguration.AccessToken, dropboxDestinationConfiguration.AccessSecret, AccessLevel.Full);
                    dropboxDestinationConfiguration.Auth2Token = DropboxAuthorization.GetTokenFromOAuth1(template);
                }

                // The profile is read from configuration info already present. This method does
                // not fetch it.
                var profile = (dropboxDestinationConfiguration.ConfigurationInfo as DropboxConfigurationInfo).UserProfile;

                // A missing profile shows the not-set text instead of a name.
                return profile == null ? LocalStrings.DropboxConfigurationNotSetText : profile.DisplayName;
            }

            return LocalStrings.DropboxConfigurationNotSetText;
        }

        ///<summary>Evaluates text to display.
        ///</summary>
        ///<param name="destination"></param>
        ///<returns></returns>
        private string EvaluateEmail(DropboxDestination destination)
        {
            if (destination != null)
            {
                // Reads the same profile source as EvaluateAccountText. There is no email when the
                // profile is absent.
                var profile = (destination.Configuration.ConfigurationInfo as DropboxConfigurationInfo).UserProfile;
                if (profile == null)
                {
                    return string.Empty;
                }
                return profile.Email;
            }

            return string.Empty;
        }

        internal void UpdateProfileAsync()
        {
            UpdateProfileAsync(this.Destination);
        }

        ///<summary>
        ///</summary>
        ///<param name="destination"></param>
        private void UpdateProfileAsync(DropboxDestination destination)
        {
            // A new worker is created on each call, so overlapping refreshes run independently and
            // the one that completes last sets the text.
            var bw = new BackgroundWorker
            {
                WorkerSupportsCancellation = true
            };
            bw.DoWork += (sender, args) =>
            {
                try
                {
                    // The array order is fixed: index 0 holds the account text and index 1 the
                    // email. The completion handler reads them by these indexes.
                    args.Result = new[] { EvaluateAccountText(destination), EvaluateEmail(destination) };
                }
                catch (Exception exception)
                {
                    // The exception is returned as the result instead of escaping, so the
                    // completion handler tells the two outcomes apart by a type check.
                    args.Result = exception;
                }
            };
            bw.RunWorkerCompleted += (sender, args) =>
            {
                // RunWorkerCompleted is raised through the synchronization context captured by
                // RunWorkerAsync, so on the UI thread the controls can be updated directly.
                if (args.Result is Exception)
                {
                    var ex = args.Result as Exception;

                    // Error state
                    accountTextBox.Text = Resources.LocalStrings.ErrorHint;

                    // Error icon
                    errorIcon.TooltipTitle = destination.Configuration.Name;
                    // The tooltip shows the full message, while the consistency message gets only
                    // ex.Message.
                    errorIcon.TooltipText = ExceptionTool.GetFullMessage(ex);
                    errorIcon.Visible = true;

                    // Error message
                    _authMessage.Text = ex.Message;
                    // Adds, or refreshes, the shared local error entry for this destination.
                    destination.Consistency.PostAddConsistencyMessage(_authMessage);
                }
                else
                {
                    // Error icon
                    errorIcon.TooltipText = string.Empty;
                    // On success the icon is hidden and its tooltip cleared.
                    errorIcon.Visible = false;

                    var result = (string[])args.Result;
                    accountTextBox.Text = result[0];
                    emailTextBox.Text = result[1];

                    // Error message
                    _authMessage.Text = string.Empty;
                    // Removes the same instance posted on failure.
                    destination.Consistency.PostRemoveConsistencyMessage(_authMessage);
                }
            };

            // Connecting state
            accountTextBox.Text = Resources.LocalStrings.ConnectProgressMessage;

            // The "connecting" text set just above stays until the completion handler replaces it.
            bw.RunWorkerAsync();
        }

        ///<summary>Raised when authorization is requested.
        ///</summary>
        public event EventHandler<AppAuthorizationEventArgs> AppAuthorization;

        ///<summary>Raising event.
        ///</summary>
        protected void RaiseAppAuthorization(AppAuthorizationEventArgs e)
        {
            // A local copy guards against an unsubscribe between the check and the call.
            var handler = AppAuthorization;
            if (handler != null) handler(this, e);
        }

        ///<summary>Event handler.
        ///</summary>
        ///<param name="sender"></param>
        ///<param name="e"></param>
        private void UpdateAccountLinkLabelLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Uses the same authorization handoff as the Authorize button, with this control as
            // the owner.
            OpenAuthorization.DoAuthorization(this, RaiseAppAuthorization);
        }

        ///<summary>Gets authconsistency message instance.
        ///</summary>
        internal IConsistencyMessage AuthMessage
        {
            // Exposes the shared instance so other code can refer to the same keyed entry.
            get { return _authMessage; }
        }
    }
}
