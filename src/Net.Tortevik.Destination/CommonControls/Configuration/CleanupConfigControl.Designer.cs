namespace Net.Tortevik.Destination.CommonControls.Configuration
{
	partial class CleanupConfigControl
	{
		private System.ComponentModel.IContainer components = null;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		private void InitializeComponent()
		{
			this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
			this.autoDeleteLabel = new System.Windows.Forms.Label();
			this.monthsEdit = new System.Windows.Forms.NumericUpDown();
			this.monthsLabel = new System.Windows.Forms.Label();
			this.daysEdit = new System.Windows.Forms.NumericUpDown();
			this.daysLabel = new System.Windows.Forms.Label();
			this.flowLayoutPanel1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.monthsEdit)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.daysEdit)).BeginInit();
			this.SuspendLayout();
			// 
			// flowLayoutPanel1
			// 
			this.flowLayoutPanel1.Controls.Add(this.autoDeleteLabel);
			this.flowLayoutPanel1.Controls.Add(this.monthsEdit);
			this.flowLayoutPanel1.Controls.Add(this.monthsLabel);
			this.flowLayoutPanel1.Controls.Add(this.daysEdit);
			this.flowLayoutPanel1.Controls.Add(this.daysLabel);
			this.flowLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.flowLayoutPanel1.Location = new System.Drawing.Point(0, 0);
			this.flowLayoutPanel1.Name = "flowLayoutPanel1";
			this.flowLayoutPanel1.Size = new System.Drawing.Size(291, 27);
			this.flowLayoutPanel1.TabIndex = 0;
			// 
			// autoDeleteLabel
			// 
			this.autoDeleteLabel.AutoSize = true;
			this.autoDeleteLabel.Location = new System.Drawing.Point(3, 5);
			this.autoDeleteLabel.Margin = new System.Windows.Forms.Padding(3, 5, 3, 0);
			this.autoDeleteLabel.Name = "autoDeleteLabel";
			this.autoDeleteLabel.Size = new System.Drawing.Size(88, 13);
			this.autoDeleteLabel.TabIndex = 0;
			this.autoDeleteLabel.Text = "Auto delete after:";
			// 
			// monthsEdit
			// 
			this.monthsEdit.Location = new System.Drawing.Point(97, 3);
			this.monthsEdit.Maximum = new decimal(new int[] {
			99,
			0,
			0,
			0});
			this.monthsEdit.Name = "monthsEdit";
			this.monthsEdit.Size = new System.Drawing.Size(36, 20);
			this.monthsEdit.TabIndex = 1;
			// 
			// monthsLabel
			// 
			this.monthsLabel.AutoSize = true;
			this.monthsLabel.Location = new System.Drawing.Point(136, 5);
			this.monthsLabel.Margin = new System.Windows.Forms.Padding(0, 5, 3, 0);
			this.monthsLabel.Name = "monthsLabel";
			this.monthsLabel.Size = new System.Drawing.Size(41, 13);
			this.monthsLabel.TabIndex = 2;
			this.monthsLabel.Text = "months";
			// 
			// daysEdit
			// 
			this.daysEdit.Location = new System.Drawing.Point(183, 3);
			this.daysEdit.Maximum = new decimal(new int[] {
			365,
			0,
			0,
			0});
			this.daysEdit.Name = "daysEdit";
			this.daysEdit.Size = new System.Drawing.Size(36, 20);
			this.daysEdit.TabIndex = 3;
			// 
			// daysLabel
			// 
			this.daysLabel.AutoSize = true;
			this.daysLabel.Location = new System.Drawing.Point(222, 5);
			this.daysLabel.Margin = new System.Windows.Forms.Padding(0, 5, 3, 0);
			this.daysLabel.Name = "daysLabel";
			this.daysLabel.Size = new System.Drawing.Size(29, 13);
			this.daysLabel.TabIndex = 4;
			this.daysLabel.Text = "days";
			// 
			// CleanupConfigControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.flowLayoutPanel1);
			this.Name = "CleanupConfigControl";
			this.Size = new System.Drawing.Size(291, 27);
			this.flowLayoutPanel1.ResumeLayout(false);
			this.flowLayoutPanel1.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.monthsEdit)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.daysEdit)).EndInit();
			this.ResumeLayout(false);
		}

		#endregion

		private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
		private System.Windows.Forms.Label autoDeleteLabel;
		private System.Windows.Forms.NumericUpDown monthsEdit;
		private System.Windows.Forms.Label monthsLabel;
		private System.Windows.Forms.NumericUpDown daysEdit;
		private System.Windows.Forms.Label daysLabel;
	}
}
