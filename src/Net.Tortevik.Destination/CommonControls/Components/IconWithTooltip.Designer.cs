namespace Net.Tortevik.Destination.CommonControls.Components {

  using Net.Tortevik.Destination.Properties;

  partial class IconWithTooltip
  {
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    private System.Windows.Forms.ToolTip tipHelp;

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
        components = new System.ComponentModel.Container();
        tipHelp = new System.Windows.Forms.ToolTip(components);
        this.SuspendLayout();
        // 
        // tipHelp
        // 
        tipHelp.ToolTipIcon = System.Windows.Forms.ToolTipIcon.Info;
        // 
        // IconWithTooltip
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.BackgroundImage = global::Net.Tortevik.Destination.Properties.Resources.info_16;
        this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
        this.Cursor = System.Windows.Forms.Cursors.Help;
        this.DoubleBuffered = true;
        this.Name = "IconWithTooltip";
        this.Size = new System.Drawing.Size(25, 18);
        this.Click += new System.EventHandler(this.IconWithTooltipClick);
        this.MouseLeave += new System.EventHandler(this.IconWithTooltipMouseLeave);
        this.MouseHover += new System.EventHandler(this.IconWithTooltipMouseHover);
        this.ResumeLayout(false);

    }
    #endregion
  }
}
