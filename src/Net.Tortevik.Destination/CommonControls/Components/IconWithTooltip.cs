/*
 * Shows an info icon whose tooltip, with its title, appears when the control is hovered or clicked
 * and is cleared when the mouse leaves; the text and title come from two properties exposed in the
 * designer.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Net.Tortevik.Destination.Core;

namespace Net.Tortevik.Destination.CommonControls.Components {
  public partial class IconWithTooltip : System.Windows.Forms.UserControl 
  {
    public IconWithTooltip() 
    {
      InitializeComponent();
    }
             
    [Description("Tooltip that will be popuped")]
    [Browsable(true)]
    [Category("ControlSettings")]
    public string TooltipText { get; set; }

    [Browsable(true)]
    [Description("Tooltip header")]
    [Category("ControlSettings")]
    public string TooltipTitle { get; set; }

    private void IconWithTooltipClick(object sender, EventArgs e)
    {
      SetTooltip(true);
    }

    private void IconWithTooltipMouseHover(object sender, EventArgs e)
    {
      SetTooltip(true);
    }

    private void IconWithTooltipMouseLeave(object sender, EventArgs e)
    {
      SetTooltip(false);
    }

    /// <summary>
    /// Reads both properties on every call, so a change to TooltipText or TooltipTitle shows on the
    /// next hover; passing null text removes the tooltip from this control.
    /// </summary>
    private void SetTooltip(bool show)
    {
      tipHelp.ToolTipTitle = TooltipTitle;
      tipHelp.SetToolTip(this, show ? TooltipText : null);
    }
  }
}
