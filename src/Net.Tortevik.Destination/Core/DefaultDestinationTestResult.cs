/*
 * Holds the outcome and message of a destination test and tells listeners such as data bindings
 * when either one changes. The setters are internal, so only code in this assembly can update a
 * result. Each setter ignores a value equal to the current one and otherwise stores it and raises
 * PropertyChanged with the property's name.
 */
using System.ComponentModel;
namespace Net.Tortevik.Destination.Core
{
    /// <summary>
    /// Destination test result
    /// </summary>
    public class DefaultDestinationTestResult : IDestinationTestResult, INotifyPropertyChanged
    {
        TestResult _result;
        string _message;

        /// <summary>
        /// Test result
        /// </summary>
        public TestResult Result
        {
            get
            {
                return _result;
            }
            internal set
            {
                // Returning early on an equal value means reassigning the same result raises no
                // PropertyChanged event.
                if (_result == value) return;
                _result = value;
                RaisePropertyChanged("Result");
            }
        }

        /// <summary>
        /// Test message
        /// </summary>
        public string Message
        {
            get
            {
                return _message;
            }
            internal set
            {
                // String equality compares contents, so assigning an equal but separate string
                // raises nothing.
                if (_message == value) return;
                _message = value;
                RaisePropertyChanged("Message");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            RaisePropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        protected void RaisePropertyChanged(PropertyChangedEventArgs e)
        {
            // Copying the delegate to a local first means a handler that unsubscribes between the
            // null check and the call can't cause a null invocation.
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, e);
        }
    }
}
