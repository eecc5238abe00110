using System;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using Net.Tortevik.Destination.SkyDrive.Business;
using Net.Tortevik.Destination.SkyDrive.Resources;
using RestSharp;

namespace Net.Tortevik.Destination.SkyDrive.Controls
{
    /// <summary>
    /// The Live sign-in: shows the sign-in address and a prompt for the code the user is given
    /// there, then exchanges the code at the token endpoint on a worker thread. The result (the
    /// token reply or the error) is handed to appAuthorization on the calling (UI) thread.
    /// </summary>
    internal static class OpenAuthorization
    {
        /// <summary>
        /// The sign-in page; the appSettings key SkyDrive.AuthorizeUrl points it elsewhere.
        /// </summary>
        internal static string AuthorizeUrl
        {
            get { return ConfigurationManager.AppSettings["SkyDrive.AuthorizeUrl"] ?? "https://login.live.com/oauth20_authorize.srf"; }
        }

        internal static string GetAuthorizationAddress()
        {
            return string.Format("{0}?client_id={1}&scope={2}&response_type=code&redirect_uri={3}",
                AuthorizeUrl, SkyDriveConfigurationInfo.ClientId, Uri.EscapeDataString("wl.signin wl.offline_access wl.skydrive_update"),
                Uri.EscapeDataString(SkyDriveConfigurationInfo.RedirectUri));
        }

        /// <summary>
        /// Nothing is raised when the user cancels the prompt or leaves the code empty.
        /// </summary>
        internal static void DoAuthorization(Control owner, Action requestAuthorization, Action<AppAuthorizationEventArgs> appAuthorization)
        {
            var code = PromptCode(owner, GetAuthorizationAddress());
            if (string.IsNullOrEmpty(code))
                return;

            requestAuthorization();

            var worker = new BackgroundWorker();
            worker.DoWork += (sender, args) => args.Result = RequestAccessToken(code);
            worker.RunWorkerCompleted += (sender, args) =>
                appAuthorization(args.Error != null
                    ? new AppAuthorizationEventArgs(args.Error)
                    : new AppAuthorizationEventArgs((JObject)args.Result));
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Exchanges the code with a form-encoded POST, as AuthInfo.RequestRefresh does with the
        /// refresh token. An "error" field in the reply is left for AuthInfo to throw.
        /// </summary>
        internal static JObject RequestAccessToken(string code)
        {
            var restClient = new RestClient(AuthInfo.TokenUrl) { UserAgent = Provider.GetUserAgent() };
            var request = new RestRequest(Method.POST);
            request.AddParameter("application/x-www-form-urlencoded", string.Format("client_id={0}&client_secret={1}&redirect_uri={2}&grant_type=authorization_code&code={3}",
                    SkyDriveConfigurationInfo.ClientId, SkyDriveConfigurationInfo.ClientSecret, Uri.EscapeDataString(SkyDriveConfigurationInfo.RedirectUri), Uri.EscapeDataString(code)), ParameterType.RequestBody);
            var response = restClient.Execute(request);

            Exception exception;
            if (ResponseChecker.HasError(response, out exception))
                throw exception;

            return JObject.Parse(response.Content);
        }

        /// <summary>
        /// Returns the pasted code, trimmed, or null when the prompt is cancelled.
        /// </summary>
        private static string PromptCode(Control owner, string address)
        {
            using (var form = new Form
                {
                    Name = "AuthorizationCodeForm",
                    Text = LocalStrings.AuthorizationCodeCaption,
                    FormBorderStyle = FormBorderStyle.FixedDialog,
                    StartPosition = FormStartPosition.CenterParent,
                    MinimizeBox = false,
                    MaximizeBox = false,
                    ShowInTaskbar = false,
                    ClientSize = new System.Drawing.Size(420, 150)
                })
            {
                var promptLabel = new Label { Text = LocalStrings.AuthorizationCodePrompt, Left = 10, Top = 10, Width = 400, Height = 30 };
                var addressTextBox = new TextBox { Name = "addressTextBox", Text = address, ReadOnly = true, Left = 10, Top = 42, Width = 300 };
                var openLinkLabel = new LinkLabel { Text = LocalStrings.OpenBrowserText, Left = 316, Top = 45, AutoSize = true };
                var codeTextBox = new TextBox { Name = "codeTextBox", Left = 10, Top = 76, Width = 400 };
                var okButton = new Button { Name = "okButton", Text = "OK", DialogResult = DialogResult.OK, Left = 254, Top = 112, Width = 75 };
                var cancelButton = new Button { Name = "cancelButton", Text = LocalStrings.CancelButtonText, DialogResult = DialogResult.Cancel, Left = 335, Top = 112, Width = 75 };
                openLinkLabel.LinkClicked += (sender, e) =>
                {
                    try
                    {
                        Process.Start(address);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message, LocalStrings.ErrorCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                };
                form.Controls.AddRange(new Control[] { promptLabel, addressTextBox, openLinkLabel, codeTextBox, okButton, cancelButton });
                form.AcceptButton = okButton;
                form.CancelButton = cancelButton;
                form.ActiveControl = codeTextBox;

                return form.ShowDialog(owner == null ? null : owner.FindForm()) == DialogResult.OK ? codeTextBox.Text.Trim() : null;
            }
        }
    }
}
