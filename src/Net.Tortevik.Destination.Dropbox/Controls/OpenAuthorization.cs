/*
 * Runs the Dropbox sign-in as one synchronous call. A provider built from the application key and
 * secret gives the authorize address, and a modal prompt shows that address and takes the pasted
 * code. The same provider then exchanges the code for an OAuth2 token. Every failure reaches the
 * caller through the same callback as a success, so the caller handles both in one handler.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using Net.Tortevik.Destination.Dropbox.Business;
using Net.Tortevik.Destination.Dropbox.Resources;
using Spring.Social.Dropbox.Api;
using Spring.Social.Dropbox.Connect;

namespace Net.Tortevik.Destination.Dropbox.Controls
{
    /// <summary>
    /// The Dropbox sign-in: the user opens the Dropbox page, allows access and pastes the code the
    /// page shows into a small prompt, which is exchanged for an OAuth2 token.
    /// </summary>
    internal static class OpenAuthorization
    {
        /// <summary>
        /// Calls back with the token or the error; a cancelled prompt calls back with nothing.
        /// </summary>
        internal static void DoAuthorization(Control owner, Action<AppAuthorizationEventArgs> appAuthorization)
        {
            // One provider both builds the address and exchanges the code, so both steps use the
            // same key, secret and full access level.
            var provider = new DropboxServiceProvider(AppData.GetAppKey(), AppData.GetAppSecret(), AccessLevel.Full);
            string code;
            try
            {
                // A failure while building the address or showing the prompt goes to the callback
                // as an error instead of propagating to the caller.
                code = PromptCode(owner, provider.BuildAuthorizeUrl());
            }
            catch (Exception ex)
            {
                appAuthorization(new AppAuthorizationEventArgs(ex));
                return;
            }
            if (code == null)
            {
                return;
            }

            // The callback runs outside the try, so an exception thrown by the handler itself is
            // not caught and reported again as a second error callback.
            AppAuthorizationEventArgs result;
            try
            {
                result = new AppAuthorizationEventArgs(new AuthToken { AccessToken = provider.ExchangeForAccessToken(code) });
            }
            catch (Exception ex)
            {
                result = new AppAuthorizationEventArgs(ex);
            }
            appAuthorization(result);
        }

        /// <summary>
        /// Shows the page's address (a click opens it in the browser) and a box for the code;
        /// returns the code, or null when cancelled.
        /// </summary>
        private static string PromptCode(Control owner, string authorizeUrl)
        {
            using (var form = new Form
            {
                Text = LocalStrings.AuthorizationPromptTitle,
                Width = 460,
                Height = 200,
                FormBorderStyle = FormBorderStyle.FixedDialog,
                StartPosition = FormStartPosition.CenterParent,
                MinimizeBox = false,
                MaximizeBox = false
            })
            {
                var table = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 1 };
                // A maximum height of 0 leaves the height unlimited, so the auto-sized label wraps
                // a long address at 430 pixels and grows downward.
                var linkLabel = new LinkLabel { Text = authorizeUrl, AutoSize = true, MaximumSize = new System.Drawing.Size(430, 0) };
                linkLabel.LinkClicked += (sender, e) =>
                {
                    try
                    {
                        // A failure to open the browser is shown in a message box, so the dialog
                        // stays open and the user can still paste a code.
                        Process.Start(authorizeUrl);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message, LocalStrings.ErrorCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                };
                var codeTextBox = new TextBox { Name = "codeTextBox", Dock = DockStyle.Fill };
                // Setting DialogResult on the buttons closes the modal form with that result, so
                // no click handlers are needed.
                var okButton = new Button { Text = LocalStrings.OkButtonText, DialogResult = DialogResult.OK };
                var cancelButton = new Button { Text = LocalStrings.CancelButtonText, DialogResult = DialogResult.Cancel };
                var buttons = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, Dock = DockStyle.Fill, AutoSize = true };
                buttons.Controls.Add(cancelButton);
                buttons.Controls.Add(okButton);
                table.Controls.Add(new Label { Text = LocalStrings.AuthorizationPromptText, AutoSize = true, MaximumSize = new System.Drawing.Size(430, 0) }, 0, 0);
                table.Controls.Add(linkLabel, 0, 1);
                table.Controls.Add(codeTextBox, 0, 2);
                table.Controls.Add(buttons, 0, 3);
                form.Controls.Add(table);
                // Enter confirms and Esc cancels, and the focus starts in the code box so the code
                // can be pasted at once.
                form.AcceptButton = okButton;
                form.CancelButton = cancelButton;
                form.ActiveControl = codeTextBox;

                // When there is no owner, or it sits on no form, the dialog is shown without an
                // explicit owner.
                var owningForm = owner != null ? owner.FindForm() : null;
                // The text is returned as typed. An empty box confirmed with OK returns an empty
                // string rather than null, so it still goes to the exchange.
                return form.ShowDialog(owningForm) == DialogResult.OK ? codeTextBox.Text : null;
            }
        }
    }
}
