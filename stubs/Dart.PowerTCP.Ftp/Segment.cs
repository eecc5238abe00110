// Stands in for Dart.PowerTCP.Ftp.Segment and SegmentEventArgs of the commercial Dart PowerTCP FTP
// library: one command sent or one reply received, as handed to the Trace event.
using System;

namespace Dart.PowerTCP.Ftp
{
    public class Segment
    {
        private readonly string _text;

        public Segment(bool sent, string text)
        {
            Sent = sent;
            _text = text;
        }

        /// <summary>
        /// True for a command sent to the server, false for a reply from it.
        /// </summary>
        public bool Sent { get; private set; }

        public override string ToString()
        {
            return _text;
        }
    }

    public class SegmentEventArgs : EventArgs
    {
        public SegmentEventArgs(Segment segment)
        {
            Segment = segment;
        }

        public Segment Segment { get; private set; }
    }
}
