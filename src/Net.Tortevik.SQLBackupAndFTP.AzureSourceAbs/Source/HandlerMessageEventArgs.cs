/*
 * Wraps one HandlerMessage as event data; the reference is stored as given, with no null check.
 */
using System;

namespace Net.Tortevik.SQLBackupAndFTP.AzureSourceAbs.Source
{
    public class HandlerMessageEventArgs : EventArgs
    {

        public HandlerMessageEventArgs(HandlerMessage message)
        {
            Message =  message;
        }
        public HandlerMessage Message { get; private set; }
    }
}
