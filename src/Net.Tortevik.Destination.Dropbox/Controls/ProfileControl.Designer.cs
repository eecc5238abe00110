using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Net.Tortevik.Destination.CommonControls.Components;
using Net.Tortevik.Destination.Dropbox.Business;
using Net.Tortevik.Destination.Dropbox.Properties;

namespace Net.Tortevik.Destination.Dropbox.Controls
{
    ///<summary>Profile settings page.
    ///</summary>
    public partial class ProfileControl
    {
        

        private System.ComponentModel.IContainer components = null;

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

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.updateAccountLinkLabel = new System.Windows.Forms.LinkLabel();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.accountTextBox = new System.Windows.Forms.TextBox();
            this.errorIcon = new Net.Tortevik.Destination.CommonControls.Components.IconWithTooltip();
            this.emailTextBox = new System.Windows.Forms.RichTextBox();
            this.folderNameLabel = new System.Windows.Forms.Label();
            this.folderNameTextBox = new System.Windows.Forms.TextBox();
            this.flowLayoutPanel1.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.AutoSize = true;
            this.flowLayoutPanel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.flowLayoutPanel1.Controls.Add(this.updateAccountLinkLabel);
            this.flowLayoutPanel1.Controls.Add(this.tableLayoutPanel1);
            this.flowLayoutPanel1.Controls.Add(this.emailTextBox);
            this.flowLayoutPanel1.Controls.Add(this.folderNameLabel);
            this.flowLayoutPanel1.Controls.Add(this.folderNameTextBox);
            this.flowLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.flowLayoutPanel1.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.flowLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Size = new System.Drawing.Size(190, 102);
            this.flowLayoutPanel1.TabIndex = 0;
            // 
            // updateAccountLinkLabel
            // 
            this.updateAccountLinkLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.updateAccountLinkLabel.AutoSize = true;
            this.updateAccountLinkLabel.Location = new System.Drawing.Point(135, 0);
            this.updateAccountLinkLabel.Name = "updateAccountLinkLabel";
            this.updateAccountLinkLabel.Size = new System.Drawing.Size(52, 13);
            this.updateAccountLinkLabel.TabIndex = 1;
            this.updateAccountLinkLabel.TabStop = true;
            this.updateAccountLinkLabel.Text = "change...";
            this.updateAccountLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.UpdateAccountLinkLabelLinkClicked);
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 2;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.accountTextBox, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.errorIcon, 0, 0);
            this.tableLayoutPanel1.Location = new System.Drawing.Point(3, 16);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 1;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.Size = new System.Drawing.Size(184, 25);
            this.tableLayoutPanel1.TabIndex = 9;
            // 
            // accountTextBox
            // 
            this.accountTextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.accountTextBox.Cursor = System.Windows.Forms.Cursors.Arrow;
            this.accountTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.accountTextBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.accountTextBox.Location = new System.Drawing.Point(27, 6);
            this.accountTextBox.Margin = new System.Windows.Forms.Padding(3, 6, 3, 0);
            this.accountTextBox.Multiline = true;
            this.accountTextBox.Name = "accountTextBox";
            this.accountTextBox.ReadOnly = true;
            this.accountTextBox.Size = new System.Drawing.Size(154, 19);
            this.accountTextBox.TabIndex = 3;
            this.accountTextBox.TabStop = false;
            // 
            // errorIcon
            // 
            this.errorIcon.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.errorIcon.BackgroundImage = Properties.Resources.error_16;
            this.errorIcon.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.errorIcon.Cursor = System.Windows.Forms.Cursors.Help;
            this.errorIcon.Location = new System.Drawing.Point(3, 3);
            this.errorIcon.Name = "errorIcon";
            this.errorIcon.Size = new System.Drawing.Size(18, 18);
            this.errorIcon.TabIndex = 0;
            this.errorIcon.TooltipText = null;
            this.errorIcon.TooltipTitle = null;
            this.errorIcon.Visible = false;
            // 
            // emailTextBox
            // 
            this.emailTextBox.BackColor = System.Drawing.SystemColors.Control;
            this.emailTextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.emailTextBox.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            this.emailTextBox.Location = new System.Drawing.Point(3, 44);
            this.emailTextBox.Margin = new System.Windows.Forms.Padding(3, 0, 3, 0);
            this.emailTextBox.Name = "emailTextBox";
            this.emailTextBox.ReadOnly = true;
            this.emailTextBox.Size = new System.Drawing.Size(184, 13);
            this.emailTextBox.TabIndex = 7;
            this.emailTextBox.TabStop = false;
            this.emailTextBox.Text = "";
            // 
            // folderNameLabel
            // 
            this.folderNameLabel.AutoSize = true;
            this.folderNameLabel.ForeColor = System.Drawing.SystemColors.ControlText;
            this.folderNameLabel.Location = new System.Drawing.Point(0, 63);
            this.folderNameLabel.Margin = new System.Windows.Forms.Padding(0, 6, 3, 3);
            this.folderNameLabel.Name = "folderNameLabel";
            this.folderNameLabel.Size = new System.Drawing.Size(124, 13);
            this.folderNameLabel.TabIndex = 6;
            this.folderNameLabel.Text = "Folder (path) on Dropbox";
            // 
            // folderNameTextBox
            // 
            this.folderNameTextBox.Location = new System.Drawing.Point(3, 79);
            this.folderNameTextBox.Margin = new System.Windows.Forms.Padding(3, 0, 3, 3);
            this.folderNameTextBox.Name = "folderNameTextBox";
            this.folderNameTextBox.Size = new System.Drawing.Size(184, 20);
            this.folderNameTextBox.TabIndex = 0;
            // 
            // ProfileControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.Controls.Add(this.flowLayoutPanel1);
            this.Name = "ProfileControl";
            this.Size = new System.Drawing.Size(190, 102);
            this.Load += new System.EventHandler(this.ProfileControlLoad);
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel1.PerformLayout();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private FlowLayoutPanel flowLayoutPanel1;
        private TextBox accountTextBox;
        private Label folderNameLabel;
        private RichTextBox emailTextBox;
        private LinkLabel updateAccountLinkLabel;
        private TextBox folderNameTextBox;
        private IconWithTooltip errorIcon;
        private TableLayoutPanel tableLayoutPanel1;
    }
}
