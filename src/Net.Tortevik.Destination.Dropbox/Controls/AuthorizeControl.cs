/*
 * Shows a read-only instruction text and an Authorize button. The text set in the designer is kept
 * as a format template and filled with the product name from the OnGetJobDescription delegate,
 * both on Load and whenever UpdateData is called. A button click passes this control and
 * RaiseAppAuthorization to OpenAuthorization.DoAuthorization, so subscribers to AppAuthorization
 * receive the outcome.
 */
using System;
using System.Windows.Forms;
using Net.Tortevik.Destination.Core;

namespace Net.Tortevik.Destination.Dropbox.Controls
{
    ///<summary>
    /// UserControl implementation that represents authorize command for Authorize settings page.
    ///</summary>
    public partial class AuthorizeControl : UserControl
    {
        ///<summary>Public constructor.
        ///</summary>
        public AuthorizeControl()
        {
            InitializeComponent();
            // The template is captured right after InitializeComponent, before any formatting.
            // Later Format calls therefore always start from the text with its {0} placeholder, so
            // repeated UpdateData calls keep substituting.
            MessageLabel = textBox1.Text;
        }

        private void AuthorizeControlLoad(object sender, EventArgs e)
        {
            var description = GetJobDescription();
            // With no description the current text is left as it is.
            textBox1.Text = description != null ? string.Format(MessageLabel, description.ProductName) : textBox1.Text;
        }

        ///<summary>Message label.
        ///</summary>
        protected string MessageLabel { get; private set; }

        ///<summary>Event handler wrapper.
        ///</summary>
        public event EventHandler<AppAuthorizationEventArgs> AppAuthorization;

        ///<summary>Event handler wrapper.
        ///</summary>
        protected void RaiseAppAuthorization(AppAuthorizationEventArgs e)
        {
            // Copying to a local keeps an unsubscribe between the null check and the call from
            // causing a null invocation.
            var handler = AppAuthorization;
            if (handler != null) handler(this, e);
        }

        private void AuthorizeButtonClick(object sender, EventArgs e)
        {
            OpenAuthorization.DoAuthorization(this, RaiseAppAuthorization);
        }

        private IJobDescription GetJobDescription()
        {
            // Yields null when no delegate has been assigned, which callers treat as "leave text
            // unchanged".
            return OnGetJobDescription == null ? null : OnGetJobDescription();
        }

        ///<summary>Updates message text.
        ///</summary>
        public void UpdateData()
        {
            var description = GetJobDescription();

            textBox1.Text = description != null ? string.Format(MessageLabel, description.ProductName) : textBox1.Text;
        }


        ///<summary>Event handler wrapper.
        ///</summary>
        public Func<IJobDescription> OnGetJobDescription;
    }
}
