using System;
using System.Windows.Forms;
using Net.Tortevik.Destination.Core;

namespace Net.Tortevik.Destination.SkyDrive.Controls
{
    ///<summary>
    /// UserControl implementation that represents the authorize command of the SkyDrive settings.
    ///</summary>
    public partial class AuthControl : UserControl
    {
        public AuthControl()
        {
            InitializeComponent();
            // The designer text still holds the {0} placeholder here, so it is kept as the
            // template; later formatting always starts from it.
            MessageLabel = textBox1.Text;
        }

        private void AuthControlLoad(object sender, EventArgs e)
        {
            UpdateData();
        }

        ///<summary>Message label.
        ///</summary>
        protected string MessageLabel { get; private set; }

        public event EventHandler<EventArgs> RequestAuthorization;

        /// <summary>
        /// Raised when the code has been accepted by the user, before it is exchanged for a token.
        /// </summary>
        protected void RaiseRequestAuthorization()
        {
            var handler = RequestAuthorization;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        public event EventHandler<AppAuthorizationEventArgs> AppAuthorization;

        protected void RaiseAppAuthorization(AppAuthorizationEventArgs e)
        {
            var handler = AppAuthorization;
            if (handler != null) handler(this, e);
        }

        private void AuthorizeButtonClick(object sender, EventArgs e)
        {
            OpenAuthorization.DoAuthorization(this, RaiseRequestAuthorization, RaiseAppAuthorization);
        }

        private IJobDescription GetJobDescription()
        {
            // A null provider yields no description.
            return OnGetJobDescription == null ? null : OnGetJobDescription();
        }

        ///<summary>Updates message text; without a job description the text is left as it is.
        ///</summary>
        public void UpdateData()
        {
            var description = GetJobDescription();

            textBox1.Text = description != null ? string.Format(MessageLabel, description.ProductName) : textBox1.Text;
        }

        public Func<IJobDescription> OnGetJobDescription;
    }
}
