/*
 * Hosts one destination's configuration editor in a panel, above Test, Save & Close and Cancel
 * buttons. Assigning Configuration either reuses the hosted editor (same configuration type) or
 * replaces it with the one the configuration creates. It then hands the editor a clone, starts an
 * asynchronous consistency check and re-raises the destination's test and consistency events from
 * this control. Save & Close checks consistency only when the configuration info reports it is
 * set, then assigns the edited clone back and raises ConfirmConfiguration. Test checks consistency
 * synchronously, then runs a progress dialog with safe upload turned off for the duration.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Net.Tortevik.Destination.Core;

namespace Net.Tortevik.Destination.CommonControls.Configuration
{
    public class ConfigurationControl : UserControl
    {
        #region Members

        /// <summary>
        /// Last configuration assigned through Configuration. The editor works on a clone, so this
        /// reference changes only on assignment, not while the user types.
        /// </summary>
        private IDestinationConfiguration _configuration;
        /// <summary>
        /// Kept so an editor created later in UpdateConfiguration receives the current level too.
        /// </summary>
        private int _licenseLevel;

        private IContainer components;
        private Panel panel2;
        private TableLayoutPanel tableLayoutPanel1;
        private FlowLayoutPanel flowLayoutPanel1;
        private Button testButton;
        private FlowLayoutPanel flowLayoutPanel2;
        private Panel configurationPanel;
        public Button okButton;
        public Button cancelButton;

        #endregion
        #region Constructors

        public ConfigurationControl()
        {
            InitializeComponent();
        }

        #endregion
        #region Properties

        public IDestinationConfiguration Configuration
        {
            get { return _configuration; }
            set
            {
                // While updating the reference, some UI controls are getting new data values, and depending on UI control events, that data values need to be updated in the reference. If reference is the same as assigned value, means no change occured, but UI controls are not updated, so configuration might end up with not correct property values
                if (_configuration == value) return;
                _configuration = value;
                UpdateConfiguration(_configuration);
            }
        }

        #endregion
        #region Utilities

        /// <summary>
        /// Example: assigning an FTP configuration while an FTP editor is hosted keeps that editor
        /// and swaps in a clone. Assigning a configuration of another type disposes the editor and
        /// adds the one the new configuration returns.
        /// </summary>
        private void UpdateConfiguration(IDestinationConfiguration configuration)
        {
            var conf = GetConfigurationControl();

            // If update configuration, mean there were no change in type of the configuration control, so just update the configuration.
            if (conf == null || conf.Configuration == null || conf.Configuration.GetType() != configuration.GetType())
            {
                ResetConfiguration();
                // If the returned control does not implement IConfigurationControl, it is still
                // shown, but conf stays null and only Text is updated.
                var control = configuration.GetConfigurationControl();
                control.Dock = DockStyle.Fill;
                configurationPanel.Controls.Add(control);
                conf = control as IConfigurationControl;
            }
            else
            {
                // The control is reused: its previous destination's handlers are detached first.
                ResetConfiguration(false);
            }

            if (conf != null)
            {
                // The clone lets edits be cancelled without touching the caller's object;
                // OkButtonClick later assigns this clone back through Configuration.
                conf.Configuration = configuration.Clone() as IDestinationConfiguration;
                // The outcome arrives through ConsistencyChanged and ConsistencyCheckComplete,
                // forwarded by the handlers attached next.
                conf.Destination.Consistency.CheckConsistencyAsync();
                // Handlers are attached on every call, to the new destination; ResetConfiguration
                // has detached them from the previous one.
                conf.Destination.Test.TestSuccess += OnTestSuccess;
                conf.Destination.Test.TestException += OnTestException;
                conf.Destination.Test.TestCancelled += OnTestCancelled;
                conf.Destination.Consistency.ConsistencyChanged += OnConsistencyChanged;
                conf.Destination.Consistency.ConsistencyCheckComplete += OnConsistencyCheckComplete;
                conf.LicenseLevel = LicenseLevel;
            }
            Text = configuration.Name;
        }

        /// <summary>
        /// Detaches from whatever Destination the hosted editor exposes at this moment, so
        /// UpdateConfiguration calls it before assigning a new clone.
        /// </summary>
        private void ResetConfiguration(bool removeControl = true)
        {
            var conf = GetConfigurationControl();
            if (conf != null)
            {
                conf.Destination.Test.TestSuccess -= OnTestSuccess;
                conf.Destination.Test.TestException -= OnTestException;
                conf.Destination.Test.TestCancelled -= OnTestCancelled;
                conf.Destination.Consistency.ConsistencyChanged -= OnConsistencyChanged;
                conf.Destination.Consistency.ConsistencyCheckComplete -= OnConsistencyCheckComplete;
            }
            if (removeControl)
            {
                // The removed control is disposed with its window handles.
                foreach (var control in configurationPanel.Controls.Cast<Control>().ToArray())
                    control.Dispose();
                configurationPanel.Controls.Clear();
            }
        }

        /// <summary>
        /// Returns null when the panel is empty or holds no control implementing the interface.
        /// </summary>
        private IConfigurationControl GetConfigurationControl()
        {
            return configurationPanel.Controls.OfType<IConfigurationControl>().FirstOrDefault();
        }

        /// <summary>
        /// The test does not start while any consistency message exists, and only the message with
        /// the lowest Code is shown. For example, codes 5 and 1 show only code 1's text. The cursor
        /// is restored on each exit path.
        /// </summary>
        private void TestButtonClick(object sender, EventArgs e)
        {
            var cursor = Cursor;
            Cursor = Cursors.WaitCursor;

            var control = configurationPanel.Controls[0] as IConfigurationControl;
            var dest = control.Destination;

            // First check consistency, without doing any changes to destination object. If consistency is ok, test upload specific files will be started with destination object without UI control
            dest.Consistency.CheckConsistency();
            var firstConsistencyMessage = dest.Consistency.Messages.OrderBy(x => x.Code).FirstOrDefault();
            if (firstConsistencyMessage != null)
            {
                MessageBox.Show(firstConsistencyMessage.Text, dest.Name, MessageBoxButtons.OK, firstConsistencyMessage.Type == ConsistencyType.Error ? MessageBoxIcon.Error : MessageBoxIcon.Warning);                
                Cursor = cursor;
                return;
            }

            // Use safe upload should be off for uploading test files, because checking configuration after we need to support unsafe and safe transfer
            var originalFileUploadSetting = dest.Files.UseSafeUpload;
            dest.Files.UseSafeUpload = false;

            // Make sure destination has the latest values set
            try
            {
                // Pushes the editor's current field values into the destination so the test uses
                // what is on screen.
                control.UpdateConfiguration();

                var testDlg = new TestProgressForm { Destination = dest, Text = Text };
                testDlg.ShowDialog();

                // A null result shows no message box.
                var result = testDlg.Result;
                if (result != null)
                {
                    MessageBox.Show(result.Message, result.Title, MessageBoxButtons.OK, result.Success ? MessageBoxIcon.Information : MessageBoxIcon.Error);
                }

            }
            finally
            {
                dest.Files.UseSafeUpload = originalFileUploadSetting;
                Cursor = cursor;
            }
        }

        /// <summary>
        /// When ConfigurationInfo.IsSet is false, the configuration is saved without a consistency
        /// check. Assigning the clone back differs from the stored reference, so
        /// UpdateConfiguration runs, keeps the same editor and gives it a fresh clone before
        /// ConfirmConfiguration is raised.
        /// </summary>
        private void OkButtonClick(object sender, EventArgs e)
        {
            var control = configurationPanel.Controls[0] as IConfigurationControl;
            var configuration = control.Configuration;

            if (configuration.ConfigurationInfo.IsSet)
            {
                string msg;
                if (!CheckConsistency(out msg))
                {
                    MessageBox.Show(msg, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
            }

            Configuration = configuration;
            RaiseConfirmConfiguration(EventArgs.Empty);
        }

        public event EventHandler<EventArgs> ConfirmConfiguration;

        /// <summary>
        /// Runs no check itself; it reads the destination's messages after UpdateConfiguration. Any
        /// message, warning or error, makes the result false. Two messages give false and a
        /// two-line text; none give true and an empty string.
        /// </summary>
        private bool CheckConsistency(out string message)
        {
            var result = true;

            var control = configurationPanel.Controls[0] as IConfigurationControl;
            control.UpdateConfiguration();

            var dest = control.Destination;
            var messages = dest.Consistency.Messages;

            var sb = new StringBuilder();

            foreach (var msg in messages)
            {
                result = false;
                sb.AppendLine(msg.Text);
            }

            message = sb.ToString();

            return result;
        }

        /// <summary>
        /// The delegate is copied to a local so a handler removed between the null test and the
        /// call cannot cause a null invocation.
        /// </summary>
        protected void RaiseConfirmConfiguration(EventArgs e)
        {
            var handler = ConfirmConfiguration;
            if (handler != null)
                handler(this, e);
        }

        private void CancelButtonClick(object sender, EventArgs e)
        {
            RaiseCancelConfiguration(EventArgs.Empty);
        }

        public event EventHandler<EventArgs> CancelConfiguration;

        protected void RaiseCancelConfiguration(EventArgs e)
        {
            var handler = CancelConfiguration;
            if (handler != null)
                handler(this, e);
        }

        public event EventHandler<EventArgs> TestSuccess;

        /// <summary>
        /// Passes on the original sender from the destination, not this control, so subscribers can
        /// tell which object reported.
        /// </summary>
        protected void RaiseTestSuccess(object sender, EventArgs e)
        {
            var handler = TestSuccess;
            if (handler != null)
                handler(sender, e);
        }

        /// <summary>
        /// Attached in UpdateConfiguration to the hosted destination and detached in
        /// ResetConfiguration.
        /// </summary>
        private void OnTestSuccess(object sender, EventArgs e)
        {
            RaiseTestSuccess(sender, e);
        }

        public event EventHandler<DestinationExceptionEventArgs> TestException;

        protected void RaiseTestException(object sender, DestinationExceptionEventArgs e)
        {
            var handler = TestException;
            if (handler != null)
                handler(sender, e);
        }

        private void OnTestException(object sender, DestinationExceptionEventArgs e)
        {
            RaiseTestException(sender, e);
        }

        public event EventHandler<EventArgs> TestCancelled;

        protected void RaiseTestCancelled(object sender, EventArgs e)
        {
            var handler = TestCancelled;
            if (handler != null)
                handler(sender, e);
        }

        private void OnTestCancelled(object sender, EventArgs e)
        {
            RaiseTestCancelled(sender, e);
        }

        public event EventHandler<ConsistencyChangedEventArgs> ConsistencyChanged;

        protected void RaiseConsistencyChanged(object sender, ConsistencyChangedEventArgs e)
        {
            var handler = ConsistencyChanged;
            if (handler != null)
                handler(sender, e);
        }

        private void OnConsistencyChanged(object sender, ConsistencyChangedEventArgs e)
        {
            RaiseConsistencyChanged(sender, e);
        }

        public event EventHandler<EventArgs> ConsistencyCheckComplete;

        protected void RaiseConsistencyCheckComplete(object sender, EventArgs e)
        {
            var handler = ConsistencyCheckComplete;
            if (handler != null)
                handler(sender, e);
        }

        private void OnConsistencyCheckComplete(object sender, EventArgs e)
        {
            RaiseConsistencyCheckComplete(sender, e);
        }

        /// <summary>
        /// Can be set before any configuration exists; the value is stored and applied when an
        /// editor is created.
        /// </summary>
        public int LicenseLevel
        {
            get { return _licenseLevel; }
            set
            {
                _licenseLevel = value;
                var control = GetConfigurationControl();
                if (control != null)
                    control.LicenseLevel = _licenseLevel;
            }
        }

        #endregion
        #region Dispose

        /// <summary>
        /// Only designer components are disposed here; the hosted editor is a child control and is
        /// disposed with the control tree by the base class.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion
        #region Component Designer generated code

        /// <summary>
        /// configurationPanel fills the area above panel2, which is docked at the bottom. Test sits
        /// on the left; Cancel and Save &amp; Close flow right to left on the right.
        /// </summary>
        private void InitializeComponent()
        {
            this.panel2 = new Panel();
            this.tableLayoutPanel1 = new TableLayoutPanel();
            this.flowLayoutPanel1 = new FlowLayoutPanel();
            this.testButton = new Button();
            this.flowLayoutPanel2 = new FlowLayoutPanel();
            this.cancelButton = new Button();
            this.okButton = new Button();
            this.configurationPanel = new Panel();
            this.panel2.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.flowLayoutPanel1.SuspendLayout();
            this.flowLayoutPanel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel2
            // 
            this.panel2.AutoSize = true;
            this.panel2.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.panel2.Controls.Add(this.tableLayoutPanel1);
            this.panel2.Dock = DockStyle.Bottom;
            this.panel2.Location = new Point(0, 222);
            this.panel2.Name = "panel2";
            this.panel2.Size = new Size(319, 46);
            this.panel2.TabIndex = 1;
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.AutoSize = true;
            this.tableLayoutPanel1.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanel1.ColumnCount = 2;
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            this.tableLayoutPanel1.Controls.Add(this.flowLayoutPanel1, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.flowLayoutPanel2, 1, 0);
            this.tableLayoutPanel1.Dock = DockStyle.Fill;
            this.tableLayoutPanel1.Location = new Point(0, 0);
            this.tableLayoutPanel1.Margin = new Padding(0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 1;
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel1.Size = new Size(319, 46);
            this.tableLayoutPanel1.TabIndex = 1000;
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.AutoSize = true;
            this.flowLayoutPanel1.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.flowLayoutPanel1.Controls.Add(this.testButton);
            this.flowLayoutPanel1.Location = new Point(3, 3);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Padding = new Padding(3);
            this.flowLayoutPanel1.Size = new Size(76, 40);
            this.flowLayoutPanel1.TabIndex = 0;
            // 
            // testButton
            // 
            this.testButton.Location = new Point(6, 6);
            this.testButton.Name = "testButton";
            this.testButton.Size = new Size(64, 28);
            this.testButton.TabIndex = 0;
            this.testButton.Text = "Test";
            this.testButton.UseVisualStyleBackColor = true;
            this.testButton.Click += TestButtonClick;
            // 
            // flowLayoutPanel2
            // 
            this.flowLayoutPanel2.AutoSize = true;
            this.flowLayoutPanel2.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.flowLayoutPanel2.Controls.Add(this.cancelButton);
            this.flowLayoutPanel2.Controls.Add(this.okButton);
            this.flowLayoutPanel2.Dock = DockStyle.Fill;
            this.flowLayoutPanel2.FlowDirection = FlowDirection.RightToLeft;
            this.flowLayoutPanel2.Location = new Point(85, 3);
            this.flowLayoutPanel2.Name = "flowLayoutPanel2";
            this.flowLayoutPanel2.Padding = new Padding(3);
            this.flowLayoutPanel2.Size = new Size(231, 40);
            this.flowLayoutPanel2.TabIndex = 1;
            // 
            // cancelButton
            // 
            this.cancelButton.AccessibleName = "CancelButton";
            this.cancelButton.DialogResult = DialogResult.Cancel;
            this.cancelButton.Location = new Point(161, 6);
            this.cancelButton.Margin = new Padding(3, 3, 0, 3);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new Size(64, 28);
            this.cancelButton.TabIndex = 2;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += CancelButtonClick;
            // 
            // okButton
            // 
            this.okButton.AccessibleName = "OkButton";
            this.okButton.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, 204);
            this.okButton.Location = new Point(36, 6);
            this.okButton.Name = "okButton";
            this.okButton.Size = new Size(119, 28);
            this.okButton.TabIndex = 1;
            this.okButton.Text = "Save && Close";
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += OkButtonClick;
            // 
            // configurationPanel
            // 
            this.configurationPanel.AutoSize = true;
            this.configurationPanel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.configurationPanel.Dock = DockStyle.Fill;
            this.configurationPanel.Location = new Point(0, 0);
            this.configurationPanel.Name = "configurationPanel";
            this.configurationPanel.Size = new Size(319, 222);
            this.configurationPanel.TabIndex = 0;
            // 
            // ConfigurationControl
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.configurationPanel);
            this.Controls.Add(this.panel2);
            this.MinimumSize = new Size(68, 68);
            this.Name = "ConfigurationControl";
            this.Size = new Size(319, 268);
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel2.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
