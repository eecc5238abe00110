using System;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.Windows.Forms;
using Net.Tortevik.Destination.Boxcom.Business;
using Newtonsoft.Json.Linq;
using RestSharp;

namespace Net.Tortevik.Destination.Boxcom.Controls
{
    /// <summary>
    /// The Box sign-in: opens Box's authorize page in the system browser, takes the code the user
    /// pastes from it, and exchanges the code for a token pair at the token endpoint.
    /// </summary>
    internal static class OpenAuthorization
    {
        /// <summary>
        /// Calls started once a code is pasted, then done with the token reply or the error, on the
        /// owner's thread. A cancelled prompt calls neither.
        /// </summary>
        internal static void DoAuthorization(Control owner, Action started, Action<AppAuthorizationEventArgs> done)
        {
            var authorizeUri = string.Format("{0}?response_type=code&client_id={1}",
                ConfigurationManager.AppSettings["Boxcom.AuthorizeUri"] ?? "https://account.box.com/api/oauth2/authorize",
                "YOUR_BOX_CLIENT_ID");
            try
            {
                Process.Start(authorizeUri);
            }
            catch (Exception)
            {
                // Without a browser the address stays in the prompt, to be opened by hand.
            }

            var code = AskCode(owner, authorizeUri);
            if (string.IsNullOrEmpty(code))
            {
                return;
            }

            started();
            var worker = new BackgroundWorker();
            worker.DoWork += (sender, args) => args.Result = RequestToken(code);
            worker.RunWorkerCompleted += (sender, args) =>
                done(args.Error != null ? new AppAuthorizationEventArgs(args.Error) : new AppAuthorizationEventArgs((JObject)args.Result));
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Exchanges the code with the same client id and secret as AuthToken.RequestRefresh; an
        /// "error" reply is returned as it is, and AuthToken turns it into an exception.
        /// </summary>
        private static JObject RequestToken(string code)
        {
            var client = new RestClient(ConfigurationManager.AppSettings["Boxcom.TokenUri"] ?? "https://api.box.com/oauth2/token");
            var request = new RestRequest(Method.POST)
                .AddParameter("grant_type", "authorization_code", ParameterType.GetOrPost)
                .AddParameter("code", code, ParameterType.GetOrPost)
                .AddParameter("client_id", "YOUR_BOX_CLIENT_ID", ParameterType.GetOrPost)
                .AddParameter("client_secret", "YOUR_BOX_CLIENT_SECRET", ParameterType.GetOrPost);
            var response = client.Execute(request);

            Exception exception;
            if (ResponseChecker.HasError(response, out exception))
            {
                throw exception;
            }

            return JObject.Parse(response.Content);
        }

        /// <summary>
        /// A small prompt showing the authorize address, with a box for the code; null when
        /// cancelled.
        /// </summary>
        private static string AskCode(Control owner, string authorizeUri)
        {
            using (var form = new Form { Name = "BoxAuthorizationForm", Text = "Box sign-in", Width = 480, Height = 200, FormBorderStyle = FormBorderStyle.FixedDialog, MinimizeBox = false, MaximizeBox = false, StartPosition = FormStartPosition.CenterParent })
            {
                var table = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 1, Padding = new Padding(8) };
                table.Controls.Add(new Label { Text = "Sign in to Box at this address (opened in your browser), allow access, then paste the code you get here:", AutoSize = true, MaximumSize = new System.Drawing.Size(440, 0) });
                table.Controls.Add(new TextBox { Text = authorizeUri, ReadOnly = true, Dock = DockStyle.Fill });
                var codeTextBox = new TextBox { Name = "codeTextBox", Dock = DockStyle.Fill };
                table.Controls.Add(codeTextBox);
                var buttons = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, Dock = DockStyle.Fill, AutoSize = true };
                var cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
                var okButton = new Button { Name = "okButton", Text = "OK", DialogResult = DialogResult.OK };
                buttons.Controls.Add(cancelButton);
                buttons.Controls.Add(okButton);
                table.Controls.Add(buttons);
                form.Controls.Add(table);
                form.AcceptButton = okButton;
                form.CancelButton = cancelButton;
                form.ActiveControl = codeTextBox;

                return form.ShowDialog(owner == null ? null : owner.FindForm()) == DialogResult.OK ? codeTextBox.Text.Trim() : null;
            }
        }
    }
}
