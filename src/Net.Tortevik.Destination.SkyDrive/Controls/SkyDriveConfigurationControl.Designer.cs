using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Net.Tortevik.Destination.CommonControls.Configuration;
using Net.Tortevik.Destination.SkyDrive.Properties;

namespace Net.Tortevik.Destination.SkyDrive.Controls
{
    partial class SkyDriveConfigurationControl
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;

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

        #region Windows Form Designer generated code

        private TableLayoutPanel mainTablePanel;
        private CleanupConfigControl cleanupConfigControl1;
        private TableLayoutPanel configurationTablePanel;
        private PictureBox logoPictureBox;
        private Label label1;

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.mainTablePanel = new System.Windows.Forms.TableLayoutPanel();
            this.label1 = new System.Windows.Forms.Label();
            this.cleanupConfigControl1 = new CleanupConfigControl();
            this.configurationTablePanel = new System.Windows.Forms.TableLayoutPanel();
            this.logoPictureBox = new System.Windows.Forms.PictureBox();
            this.mainTablePanel.SuspendLayout();
            this.configurationTablePanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.logoPictureBox)).BeginInit();
            this.SuspendLayout();
            // 
            // mainTablePanel
            // 
            this.mainTablePanel.AutoSize = true;
            this.mainTablePanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.mainTablePanel.ColumnCount = 1;
            this.mainTablePanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.mainTablePanel.Controls.Add(this.label1, 0, 2);
            this.mainTablePanel.Controls.Add(this.cleanupConfigControl1, 0, 1);
            this.mainTablePanel.Controls.Add(this.configurationTablePanel, 0, 0);
            this.mainTablePanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mainTablePanel.Location = new System.Drawing.Point(0, 0);
            this.mainTablePanel.Name = "mainTablePanel";
            this.mainTablePanel.RowCount = 3;
            this.mainTablePanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.mainTablePanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.mainTablePanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.mainTablePanel.Size = new System.Drawing.Size(293, 175);
            this.mainTablePanel.TabIndex = 0;
            // 
            // label1
            // 
            this.label1.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.label1.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            this.label1.Location = new System.Drawing.Point(33, 159);
            this.label1.Margin = new System.Windows.Forms.Padding(33, 6, 3, 3);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(233, 13);
            this.label1.TabIndex = 3;
            this.label1.Text = "Note that OneDrive limits API uploads to 100MB";
            // 
            // cleanupConfigControl1
            // 
            this.cleanupConfigControl1.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.cleanupConfigControl1.KeepInfo = null;
            this.cleanupConfigControl1.Location = new System.Drawing.Point(30, 123);
            this.cleanupConfigControl1.Margin = new System.Windows.Forms.Padding(30, 3, 3, 3);
            this.cleanupConfigControl1.Name = "cleanupConfigControl1";
            this.cleanupConfigControl1.Size = new System.Drawing.Size(260, 27);
            this.cleanupConfigControl1.TabIndex = 0;
            // 
            // configurationTablePanel
            // 
            this.configurationTablePanel.AutoSize = true;
            this.configurationTablePanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.configurationTablePanel.ColumnCount = 2;
            this.configurationTablePanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.configurationTablePanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.configurationTablePanel.Controls.Add(this.logoPictureBox, 0, 0);
            this.configurationTablePanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.configurationTablePanel.Location = new System.Drawing.Point(3, 3);
            this.configurationTablePanel.Name = "configurationTablePanel";
            this.configurationTablePanel.RowCount = 1;
            this.configurationTablePanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.configurationTablePanel.Size = new System.Drawing.Size(287, 114);
            this.configurationTablePanel.TabIndex = 1;
            // 
            // logoPictureBox
            // 
            this.logoPictureBox.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.logoPictureBox.Image = global::Net.Tortevik.Destination.SkyDrive.Properties.Resources.skydrive_100;
            this.logoPictureBox.Location = new System.Drawing.Point(3, 3);
            this.logoPictureBox.Name = "logoPictureBox";
            this.logoPictureBox.Size = new System.Drawing.Size(112, 108);
            this.logoPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.logoPictureBox.TabIndex = 0;
            this.logoPictureBox.TabStop = false;
            // 
            // SkyDriveConfigurationControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.Controls.Add(this.mainTablePanel);
            this.Name = "SkyDriveConfigurationControl";
            this.Size = new System.Drawing.Size(293, 175);
            this.mainTablePanel.ResumeLayout(false);
            this.mainTablePanel.PerformLayout();
            this.configurationTablePanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.logoPictureBox)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
