using System.ComponentModel;
using System.Windows.Forms;

namespace Net.Tortevik.Destination.CommonControls.Components
{
    /// <summary>
    /// A NumericUpDown whose blank text means no value: the text is left blank instead of being
    /// replaced by the last number.
    /// </summary>
    public class SpecialNumericUpDown : NumericUpDown
    {
        public SpecialNumericUpDown(IContainer container)
        {
            container.Add(this);
        }

        protected override void UpdateEditText()
        {
            if (string.IsNullOrEmpty(Text))
                return;
            base.UpdateEditText();
        }

        protected override void ValidateEditText()
        {
            if (string.IsNullOrEmpty(Text))
                return;
            base.ValidateEditText();
        }
    }
}
