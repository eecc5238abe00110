namespace Net.Tortevik.Destination.Core
{
    /// <summary>
    /// Immutable except Text, which can be rewritten after creation; Priority is used to order
    /// messages.
    /// </summary>
    public class DefaultConsistencyMessage : IConsistencyMessage
    {
        /// <summary>
        /// No argument is checked, so code and text may be null.
        /// </summary>
        public DefaultConsistencyMessage(string code, ConsistencyType type, string text, int priority)
        {
            Code = code;
            Type = type;
            Text = text;
            Priority = priority;
        }

        public DefaultConsistencyMessage(string code, ConsistencyType type, string text)
            : this(code, type, text, 0)
        {
        }

        public DefaultConsistencyMessage(string code, ConsistencyType type, string text, MessagePresentationStyle presentationStyle)
            : this(code, type, text, 0)
        {
            PresentationStyle = presentationStyle;
        }

        /// <summary>
        /// Where the message is shown.
        /// </summary>
        public MessagePresentationStyle PresentationStyle { get; private set; }

        #region IConsistencyMessage
        /// <summary>
        /// Message priority. 
        /// The priority for ConsistencyValidator class
        /// </summary>
        public int Priority { get; private set; }

        /// <summary>
        /// Message code
        /// </summary>
        public string Code { get; private set; }

        /// <summary>
        /// Message consistency type (info, warning, failed)
        /// </summary>
        public ConsistencyType Type { get; private set; }

        /// <summary>
        /// Message text
        /// </summary>
        public string Text { get; set; }
        #endregion
    }
}
