// Stands in for a listing entry of the commercial Dart PowerTCP FTP library: one file or folder
// of a remote folder, as Ftp.List returns it.
using System;

namespace Dart.PowerTCP.Ftp
{
    public class ListEntry
    {
        public ListEntry(string name, bool isDirectory, long size, DateTime date)
        {
            Name = name;
            IsDirectory = isDirectory;
            Size = size;
            Date = date;
        }

        public string Name { get; private set; }

        public bool IsDirectory { get; private set; }

        public long Size { get; private set; }

        /// <summary>
        /// The time of the last change, DateTime.MinValue when the server gives none.
        /// </summary>
        public DateTime Date { get; private set; }
    }
}
