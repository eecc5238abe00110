using System.Windows.Forms;

namespace Com.Tortevik.Destination.GoogleDrive
{
	/// <summary>
	/// Asks for the code Google shows once the access is allowed in the browser; OK accepts the
	/// pasted code.
	/// </summary>
	internal class AuthCodeForm : Form
	{
		private readonly TextBox codeTextBox = new TextBox { Dock = DockStyle.Fill, Name = "codeTextBox" };

		public AuthCodeForm()
		{
			Text = "Google Drive authorization";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			StartPosition = FormStartPosition.CenterScreen;
			ClientSize = new System.Drawing.Size(420, 110);
			var okButton = new Button { Text = "OK", DialogResult = DialogResult.OK };
			var cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
			var buttons = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.RightToLeft };
			buttons.Controls.Add(cancelButton);
			buttons.Controls.Add(okButton);
			var table = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 1, Padding = new Padding(9) };
			table.Controls.Add(new Label { Text = "Allow the access in the browser, then paste the code it shows here:", AutoSize = true }, 0, 0);
			table.Controls.Add(codeTextBox, 0, 1);
			table.Controls.Add(buttons, 0, 2);
			Controls.Add(table);
			AcceptButton = okButton;
			CancelButton = cancelButton;
		}

		/// <summary>
		/// The pasted code, without the blanks a copy may bring along.
		/// </summary>
		internal string AuthCode
		{
			get { return codeTextBox.Text.Trim(); }
		}
	}
}
