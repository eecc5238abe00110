namespace Net.Tortevik.Destination.Core
{
    /// <summary>
    /// Where a consistency message is shown.
    /// </summary>
    public enum MessagePresentationStyle
    {
        Window,
        ToolTip,
        WindowAndToolTip,
    }
}
