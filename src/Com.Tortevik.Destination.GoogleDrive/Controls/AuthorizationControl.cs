/*
 * A prompt view with one button: clicking it raises AppAuthorization with empty arguments, and the
 * subscriber carries out the sign-in.
 */
using System;
using System.Windows.Forms;

namespace Com.Tortevik.Destination.GoogleDrive.Controls
{
	/// <summary>
	/// Shown while Google Drive is not authorized: "Authorize..." asks for the sign-in.
	/// </summary>
	public class AuthorizationControl : UserControl
	{
		public AuthorizationControl()
		{
			var authorizeButton = new Button { Text = "Authorize...", AutoSize = true, Name = "authorizeButton" };
			authorizeButton.Click += (sender, e) => RaiseAppAuthorization(EventArgs.Empty);
			var panel = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, AutoSize = true };
			// A maximum height of 0 leaves the height free, so the text wraps at 300 pixels.
			panel.Controls.Add(new Label { Text = "Click \"Authorize...\" to open the browser and allow the access to your Google Drive, then paste the code you are given.", AutoSize = true, MaximumSize = new System.Drawing.Size(300, 0) });
			panel.Controls.Add(authorizeButton);
			Controls.Add(panel);
			AutoSize = true;
		}

		public event EventHandler<EventArgs> AppAuthorization;

		protected void RaiseAppAuthorization(EventArgs e)
		{
			// The handler is copied first so that an unsubscribe between the null check and the
			// call cannot leave a null to invoke.
			var handler = AppAuthorization;
			if (handler != null) handler(this, e);
		}
	}
}
