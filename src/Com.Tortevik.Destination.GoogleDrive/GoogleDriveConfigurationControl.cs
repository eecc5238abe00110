/*
 * A WinForms panel edits a Google Drive backup destination: the Configuration setter subscribes to
 * the configuration, fills the cleanup and max-file-size controls, and creates the Destination.
 * The Destination setter hooks the connection's and configuration's authorization events and picks
 * the hosted child control. If the stored authorization is present, configPanel hosts a
 * ConfigurationControl; otherwise it hosts an AuthorizationControl. Both hosted controls can start
 * authorization through OnCreateAuthorization. During authorization the user pastes a code into
 * AuthCodeForm, and a consistency check follows. Maximum file size is shown in megabytes and
 * stored in bytes through GoogleDriveConfigurationInfo.Mb.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Com.Tortevik.Destination.GoogleDrive.Controls;
using Com.Tortevik.Destination.GoogleDrive.Properties;
using Net.Tortevik.Destination.Core;
using Net.Tortevik.Destination.Utils;
namespace Com.Tortevik.Destination.GoogleDrive
{
  public class GoogleDriveConfigurationControl : System.Windows.Forms.UserControl, Net.Tortevik.Destination.Core.IConfigurationControl
  {
    private Net.Tortevik.Destination.Core.IDestinationConfiguration _configuration;
    private Net.Tortevik.Destination.Core.IBackupDestination _destination;
    /// <summary>
    /// The child control currently placed in configPanel; it is replaced only through
    /// CurrentConfigControl.
    /// </summary>
    private System.Windows.Forms.Control _currentConfigControl;
    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
    private System.Windows.Forms.TableLayoutPanel tableLayoutPanel2;
    private System.Windows.Forms.PictureBox statePictureBox;
    private Net.Tortevik.Destination.CommonControls.Configuration.CleanupConfigControl cleanupConfigControl1;
    private System.Windows.Forms.Panel configPanel;
    private System.Windows.Forms.LinkLabel advancedSettingsLinkLabel;
    private System.Windows.Forms.GroupBox advancedSettingsGroupBox;
    private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
    private System.Windows.Forms.Label label1;
    private System.Windows.Forms.Label label2;
    private Net.Tortevik.Destination.CommonControls.Components.SpecialNumericUpDown maxFileSizeNumericUpDown;

    public GoogleDriveConfigurationControl()
    {
      InitializeComponent();
    }

    #region Configuration

    public IDestinationConfiguration Configuration
    {
      get { return _configuration; }
      set
      {
        // Detaches the old configuration before attaching the new one, so a replaced configuration
        // no longer updates this control.
        if (_configuration != value)
        {
          if (_configuration != null)
          {
            _configuration.PropertyChanged -= OnConfigurationPropertyChanged;
            UnbindConfiguration();
          }

          _configuration = value;

          if (_configuration != null)
          {
            _configuration.PropertyChanged += OnConfigurationPropertyChanged;
            // BindConfiguration runs only after _configuration is assigned, because
            // EvaluateAdvancedSettingsVisible reads the Configuration property.
            var configuration = _configuration as GoogleDriveDestinationConfiguration;
            BindConfiguration(configuration);

            // Replacing Configuration also replaces Destination, which re-runs the view selection
            // and the event wiring in SetDestination.
            Destination = _configuration.CreateDestination();
          }
          else
          {
            Destination = null;
          }
        }
      }
    }

    private void BindConfiguration(GoogleDriveDestinationConfiguration configuration)
    {
      cleanupConfigControl1.KeepInfo = configuration.KeepInfo;
      // The advanced group starts open only when a size limit is already stored.
      IsAdvancedSettingsVisible = EvaluateAdvancedSettingsVisible();

      var maxSize = configuration.MaxFileSize ?? 0;
      // A long divided by Mb is integer division before it becomes the decimal Value: 5242880
      // bytes shows 5, 1572864 shows 1, and null or 0 shows 0. Setting Value raises ValueChanged
      // when it differs, which writes the size back through MaxFileSizeNumericUpDownValueChanged.
      maxFileSizeNumericUpDown.Value = maxSize / GoogleDriveConfigurationInfo.Mb;
    }

    private void UnbindConfiguration()
    {
      cleanupConfigControl1.KeepInfo = null;
    }

    private void OnConfigurationPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // Only MaxFileSize changes are mirrored into the numeric box; other properties are ignored
      // here.
      if (e.PropertyName == "MaxFileSize")
      {
        var configuration = sender as GoogleDriveDestinationConfiguration;

        var maxSize = configuration.MaxFileSize ?? 0;
        maxFileSizeNumericUpDown.Value = maxSize / GoogleDriveConfigurationInfo.Mb;
      }
    }

    #endregion

    #region Destination

    public IBackupDestination Destination
    {
      get { return _destination; }
      set
      {
        if (_destination != value)
        {
          if (_destination != null)
          {
            // Unhooks the old destination's events first, so its authorization prompts no longer
            // reach this control.
            DropDestination(_destination);
          }

          _destination = value;

          if (_destination != null)
          {
            SetDestination(_destination);
          }
        }
      }
    }

    private void SetDestination(IBackupDestination destination)
    {
      var gDestination = destination as GoogleDriveDestination;

      // InitializeDestinationView reads the Destination property, which the setter has already
      // assigned before calling here.
      InitializeDestinationView(gDestination);

      var connection = destination.Connection as GoogleDriveDestinationConnection;
      // When the connection needs user consent, it raises this event, and
      // OnInitializeAuthorizationUi answers with the browser and code dialog.
      connection.OnInitializeAuthorization += OnInitializeAuthorizationUi;

      var configuration = gDestination.Configuration as GoogleDriveDestinationConfiguration;
      configuration.InitializeAuthorization += OnInitializeAuthorization;

      // Starts a consistency check for the new destination; this method does not wait for its
      // result.
      destination.Consistency.CheckConsistencyAsync();
    }

    private void DropDestination(IBackupDestination destination)
    {
      var connection = destination.Connection as GoogleDriveDestinationConnection;
      connection.OnInitializeAuthorization -= OnInitializeAuthorizationUi;

      var configuration = destination.Configuration as GoogleDriveDestinationConfiguration;
      configuration.InitializeAuthorization -= OnInitializeAuthorization;
    }

    private void InitializeDestinationView(GoogleDriveDestination destination)
    {
      try
      {
        var info = destination.Configuration.ConfigurationInfo as GoogleDriveConfigurationInfo;

        var consistency = Destination.Consistency;
        // Clears an earlier "auth:error:local" consistency message before the view is rebuilt, so
        // a stale authorization error is not shown next to the new state.
        var message = consistency.Messages.FirstOrDefault(x => x.Code == "auth:error:local");
        if (message != null)
        {
            consistency.PostRemoveConsistencyMessage(message);
        }

        // Authorization counts as present when the access-token entry exists in external data; the
        // token itself is not checked.
        if (info.IsAuthorized())
        {
          CurrentConfigControl = GetConfigurationControl();
        }
        else
        {
          CurrentConfigControl = GetAuthorizationControl();
        }
        var configurationControl = CurrentConfigControl as ConfigurationControl;
        if (configurationControl != null)
        {
          // Only a ConfigurationControl receives the destination; an AuthorizationControl is left
          // without one.
          configurationControl.Destination = destination;
        }
      }
      catch (Exception ex)
      {
        MessageBox.Show(ExceptionTool.GetFullMessage(ex), Text, MessageBoxButtons.OK, MessageBoxIcon.Error);

        // On any failure the error is shown and the view falls back to the authorization control,
        // so the user can authorize again.
        CurrentConfigControl = GetAuthorizationControl();
      }
    }

    #endregion

    #region CurrentConfigControl

    protected Control CurrentConfigControl
    {
      get { return _currentConfigControl; }
      private set
      {
        if (_currentConfigControl != value)
        {
          // Layout is suspended while the old child is removed and the new one added, so the panel
          // lays out once at the end.
          SuspendLayout();

          if (_currentConfigControl != null)
          {
            configPanel.Controls.Remove(_currentConfigControl);
          }

          _currentConfigControl = value;

          if (_currentConfigControl != null)
          {
            configPanel.Controls.Add(_currentConfigControl);
            // The new child fills configPanel.
            _currentConfigControl.Dock = DockStyle.Fill;
          }

          ResumeLayout();
        }
      }
    }

    #endregion

    #region IConfigurationControl

    public void UpdateConfiguration()
    {
      var configuration = Configuration as GoogleDriveDestinationConfiguration;

      // Empty text in the box stores null rather than 0.
      if (string.IsNullOrEmpty(maxFileSizeNumericUpDown.Text))
      {
        configuration.MaxFileSize = null;
      }
      else
      {
        // The box value is rounded to its own DecimalPlaces, multiplied by Mb, then truncated to
        // long: with one decimal place, 2.5 gives 2621440 bytes.
        var val = Math.Round(maxFileSizeNumericUpDown.Value, maxFileSizeNumericUpDown.DecimalPlaces);
        configuration.MaxFileSize = (long)(val * GoogleDriveConfigurationInfo.Mb);
      }
    }

    public int LicenseLevel { get; set; }

    #endregion

    #region Authorization

    protected AuthorizationControl GetAuthorizationControl()
    {
      var control = new AuthorizationControl();
      // Both child control types send AppAuthorization to the same handler, so authorizing works
      // from either view.
      control.AppAuthorization += OnCreateAuthorization;
      return control;
    }

    protected ConfigurationControl GetConfigurationControl()
    {
      var control = new ConfigurationControl();
      control.AppAuthorization += OnCreateAuthorization;
      return control;
    }

    private void OnCreateAuthorization(object sender, EventArgs e)
    {
      var destination = Destination as GoogleDriveDestination;
      var connection = Destination.Connection as GoogleDriveDestinationConnection;
      try
      {
        connection.CreateAuthorization();
        // After CreateAuthorization succeeds, the view is rebuilt, which normally swaps the
        // authorization control for the configuration control.
        InitializeDestinationView(destination);
      }
      catch (Exception ex)
      {
        MessageBox.Show(
                        ExceptionTool.GetFullMessage(ex),
                        Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
      }
    }

    private void OnInitializeAuthorizationUi(object sender, InitializeAuthorizationEventArgs e)
    {
      try
      {
        // Opens the consent page in the default browser.
        System.Diagnostics.Process.Start(e.AuthUri.ToString());
      }
      catch (Win32Exception)
      {
        // No browser could be started (as under Mono without one): the page is opened by hand.
      }

      // The modal code dialog is shown even when no browser started; if it is cancelled, e.Result
      // is not set and no check runs.
      using var authCodeForm = new AuthCodeForm();
      if (authCodeForm.ShowDialog() == DialogResult.OK)
      {
        var authCode = authCodeForm.AuthCode;

        // The current image and cursor are saved first, so the finally block can restore them
        // after the progress state is shown.
        var image = statePictureBox.Image;
        var cursor = Cursor;
        Invoke((Action)(() =>
                        {
                          statePictureBox.Image = Properties.Resources.progress_transparent;
                          Cursor = Cursors.WaitCursor;
                          Enabled = false;
                        }));
        try
        {
          // If ProcessUserAuthorization throws, the finally block still restores the UI, the
          // exception reaches the code that raised the event, and the consistency check below is
          // skipped.
          e.Result = e.Client.ProcessUserAuthorization(authCode, e.State);
        }
        finally
        {
          Invoke((Action)(() =>
                          {
                            Cursor = cursor;
                            statePictureBox.Image = image;
                            Enabled = true;
                          }));
        }
        Destination.Consistency.CheckConsistencyAsync();
      }
    }

    private void OnInitializeAuthorization(object sender, EventArgs e)
    {
      // Any authorization re-initialization of the configuration triggers a new consistency check
      // of the current destination.
      Destination.Consistency.CheckConsistencyAsync();
    }

    #endregion

    #region AdvancedSettings

    protected bool IsAdvancedSettingsVisible
    {
      // Visibility of advancedSettingsGroupBox is the only state behind this property.
      get { return advancedSettingsGroupBox.Visible; }
      set
      {
        advancedSettingsGroupBox.Visible = value;
      }
    }

    private bool EvaluateAdvancedSettingsVisible()
    {
      var configuration = Configuration as GoogleDriveDestinationConfiguration;
      return configuration != null
             && configuration.MaxFileSize != null;
    }

    private void AdvancedSettingsLinkLabelLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
      // The link toggles the group box; it does not change the stored size.
      IsAdvancedSettingsVisible = !IsAdvancedSettingsVisible;
    }

    private void MaxFileSizeNumericUpDownValueChanged(object sender, EventArgs e)
    {
      var configuration = Configuration as GoogleDriveDestinationConfiguration;
      // Value changes that arrive with no configuration set are ignored.
      if (configuration != null)
      {
        var numeric = sender as NumericUpDown;
        // Here the rounded value is cast to long before it is multiplied by Mb: 3 gives 3145728
        // bytes.
        var val = (long)Math.Round(numeric.Value, numeric.DecimalPlaces) * GoogleDriveConfigurationInfo.Mb;
        // Zero or negative sizes are stored as null, so clearing the box to 0 removes the limit
        // value.
        configuration.MaxFileSize = val <= 0 ? (long?)null : val;
      }
    }

    #endregion

    #region Component Designer generated code

    /// <summary> 
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
        this.components = new System.ComponentModel.Container();
        this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
        this.advancedSettingsLinkLabel = new System.Windows.Forms.LinkLabel();
        this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
        this.statePictureBox = new System.Windows.Forms.PictureBox();
        this.configPanel = new System.Windows.Forms.Panel();
        this.cleanupConfigControl1 = new Net.Tortevik.Destination.CommonControls.Configuration.CleanupConfigControl();
        this.advancedSettingsGroupBox = new System.Windows.Forms.GroupBox();
        this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
        this.label1 = new System.Windows.Forms.Label();
        this.maxFileSizeNumericUpDown = new Net.Tortevik.Destination.CommonControls.Components.SpecialNumericUpDown(this.components);
        this.label2 = new System.Windows.Forms.Label();
        this.tableLayoutPanel1.SuspendLayout();
        this.tableLayoutPanel2.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)(this.statePictureBox)).BeginInit();
        this.advancedSettingsGroupBox.SuspendLayout();
        this.flowLayoutPanel1.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)(this.maxFileSizeNumericUpDown)).BeginInit();
        this.SuspendLayout();
        // 
        // tableLayoutPanel1
        // 
        this.tableLayoutPanel1.AutoSize = true;
        this.tableLayoutPanel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
        this.tableLayoutPanel1.ColumnCount = 1;
        this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
        this.tableLayoutPanel1.Controls.Add(this.advancedSettingsLinkLabel, 0, 2);
        this.tableLayoutPanel1.Controls.Add(this.tableLayoutPanel2, 0, 0);
        this.tableLayoutPanel1.Controls.Add(this.cleanupConfigControl1, 0, 1);
        this.tableLayoutPanel1.Controls.Add(this.advancedSettingsGroupBox, 0, 3);
        this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
        this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
        this.tableLayoutPanel1.Name = "tableLayoutPanel1";
        this.tableLayoutPanel1.RowCount = 4;
        this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableLayoutPanel1.Size = new System.Drawing.Size(325, 227);
        this.tableLayoutPanel1.TabIndex = 0;
        // 
        // advancedSettingsLinkLabel
        // 
        this.advancedSettingsLinkLabel.Anchor = System.Windows.Forms.AnchorStyles.Left;
        this.advancedSettingsLinkLabel.AutoSize = true;
        this.advancedSettingsLinkLabel.Location = new System.Drawing.Point(9, 154);
        this.advancedSettingsLinkLabel.Margin = new System.Windows.Forms.Padding(9, 6, 3, 3);
        this.advancedSettingsLinkLabel.Name = "advancedSettingsLinkLabel";
        this.advancedSettingsLinkLabel.Size = new System.Drawing.Size(162, 13);
        this.advancedSettingsLinkLabel.TabIndex = 6;
        this.advancedSettingsLinkLabel.TabStop = true;
        this.advancedSettingsLinkLabel.Text = "Advanced Google Drive Settings";
        this.advancedSettingsLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.AdvancedSettingsLinkLabelLinkClicked);
        // 
        // tableLayoutPanel2
        // 
        this.tableLayoutPanel2.AutoSize = true;
        this.tableLayoutPanel2.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
        this.tableLayoutPanel2.ColumnCount = 2;
        this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
        this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
        this.tableLayoutPanel2.Controls.Add(this.statePictureBox, 0, 0);
        this.tableLayoutPanel2.Controls.Add(this.configPanel, 1, 0);
        this.tableLayoutPanel2.Dock = System.Windows.Forms.DockStyle.Fill;
        this.tableLayoutPanel2.Location = new System.Drawing.Point(3, 3);
        this.tableLayoutPanel2.Margin = new System.Windows.Forms.Padding(3, 3, 3, 0);
        this.tableLayoutPanel2.Name = "tableLayoutPanel2";
        this.tableLayoutPanel2.RowCount = 1;
        this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.tableLayoutPanel2.Size = new System.Drawing.Size(319, 112);
        this.tableLayoutPanel2.TabIndex = 0;
        // 
        // statePictureBox
        // 
        this.statePictureBox.Image = global::Com.Tortevik.Destination.GoogleDrive.Properties.Resources.GoogleDrive_100;
        this.statePictureBox.Location = new System.Drawing.Point(3, 3);
        this.statePictureBox.Name = "statePictureBox";
        this.statePictureBox.Size = new System.Drawing.Size(112, 106);
        this.statePictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
        this.statePictureBox.TabIndex = 0;
        this.statePictureBox.TabStop = false;
        // 
        // configPanel
        // 
        this.configPanel.AutoSize = true;
        this.configPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
        this.configPanel.Location = new System.Drawing.Point(121, 3);
        this.configPanel.Name = "configPanel";
        this.configPanel.Size = new System.Drawing.Size(0, 0);
        this.configPanel.TabIndex = 1;
        // 
        // cleanupConfigControl1
        // 
        this.cleanupConfigControl1.Anchor = System.Windows.Forms.AnchorStyles.Left;
        this.cleanupConfigControl1.KeepInfo = null;
        this.cleanupConfigControl1.Location = new System.Drawing.Point(30, 118);
        this.cleanupConfigControl1.Margin = new System.Windows.Forms.Padding(30, 3, 3, 3);
        this.cleanupConfigControl1.Name = "cleanupConfigControl1";
        this.cleanupConfigControl1.Size = new System.Drawing.Size(292, 27);
        this.cleanupConfigControl1.TabIndex = 1;
        // 
        // advancedSettingsGroupBox
        // 
        this.advancedSettingsGroupBox.AutoSize = true;
        this.advancedSettingsGroupBox.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
        this.advancedSettingsGroupBox.Controls.Add(this.flowLayoutPanel1);
        this.advancedSettingsGroupBox.Dock = System.Windows.Forms.DockStyle.Fill;
        this.advancedSettingsGroupBox.Location = new System.Drawing.Point(3, 173);
        this.advancedSettingsGroupBox.Name = "advancedSettingsGroupBox";
        this.advancedSettingsGroupBox.Padding = new System.Windows.Forms.Padding(3, 3, 3, 9);
        this.advancedSettingsGroupBox.Size = new System.Drawing.Size(319, 51);
        this.advancedSettingsGroupBox.TabIndex = 7;
        this.advancedSettingsGroupBox.TabStop = false;
        // 
        // flowLayoutPanel1
        // 
        this.flowLayoutPanel1.AutoSize = true;
        this.flowLayoutPanel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
        this.flowLayoutPanel1.Controls.Add(this.label1);
        this.flowLayoutPanel1.Controls.Add(this.maxFileSizeNumericUpDown);
        this.flowLayoutPanel1.Controls.Add(this.label2);
        this.flowLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
        this.flowLayoutPanel1.Location = new System.Drawing.Point(3, 16);
        this.flowLayoutPanel1.Name = "flowLayoutPanel1";
        this.flowLayoutPanel1.Size = new System.Drawing.Size(313, 26);
        this.flowLayoutPanel1.TabIndex = 0;
        // 
        // label1
        // 
        this.label1.Anchor = System.Windows.Forms.AnchorStyles.Left;
        this.label1.AutoSize = true;
        this.label1.Location = new System.Drawing.Point(3, 6);
        this.label1.Name = "label1";
        this.label1.Size = new System.Drawing.Size(90, 13);
        this.label1.TabIndex = 0;
        this.label1.Text = "Split archives into";
        // 
        // maxFileSizeNumericUpDown
        // 
        this.maxFileSizeNumericUpDown.Location = new System.Drawing.Point(99, 3);
        this.maxFileSizeNumericUpDown.Maximum = new decimal(new int[] {
            1048576,
            0,
            0,
            0});
        this.maxFileSizeNumericUpDown.Name = "maxFileSizeNumericUpDown";
        this.maxFileSizeNumericUpDown.Size = new System.Drawing.Size(66, 20);
        this.maxFileSizeNumericUpDown.TabIndex = 3;
        this.maxFileSizeNumericUpDown.ValueChanged += new System.EventHandler(this.MaxFileSizeNumericUpDownValueChanged);
        // 
        // label2
        // 
        this.label2.Anchor = System.Windows.Forms.AnchorStyles.Left;
        this.label2.AutoSize = true;
        this.label2.Location = new System.Drawing.Point(168, 6);
        this.label2.Margin = new System.Windows.Forms.Padding(0, 0, 3, 0);
        this.label2.Name = "label2";
        this.label2.Size = new System.Drawing.Size(23, 13);
        this.label2.TabIndex = 2;
        this.label2.Text = "MB";
        // 
        // GoogleDriveConfigurationControl
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.AutoSize = true;
        this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
        this.Controls.Add(this.tableLayoutPanel1);
        this.Name = "GoogleDriveConfigurationControl";
        this.Size = new System.Drawing.Size(325, 227);
        this.tableLayoutPanel1.ResumeLayout(false);
        this.tableLayoutPanel1.PerformLayout();
        this.tableLayoutPanel2.ResumeLayout(false);
        this.tableLayoutPanel2.PerformLayout();
        ((System.ComponentModel.ISupportInitialize)(this.statePictureBox)).EndInit();
        this.advancedSettingsGroupBox.ResumeLayout(false);
        this.advancedSettingsGroupBox.PerformLayout();
        this.flowLayoutPanel1.ResumeLayout(false);
        this.flowLayoutPanel1.PerformLayout();
        ((System.ComponentModel.ISupportInitialize)(this.maxFileSizeNumericUpDown)).EndInit();
        this.ResumeLayout(false);
        this.PerformLayout();

    }

    #endregion
  }
}
