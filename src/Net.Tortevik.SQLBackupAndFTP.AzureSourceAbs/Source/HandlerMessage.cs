/*
 * Plain mutable holder pairing a MessageType and a number with prefix and message text.
 */
using System;

namespace Net.Tortevik.SQLBackupAndFTP.AzureSourceAbs.Source
{
    public class HandlerMessage
    {
        public MessageType Type { get; set; }
        public int Number { get; set; }
        public string Prefix { get; set; }
        public string Message { get; set; }
    }
}
