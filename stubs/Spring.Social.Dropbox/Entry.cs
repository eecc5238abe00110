// Stands in for Spring.Social.Dropbox's metadata entry: a file or folder of the Dropbox, a folder with
// its contents.
using System;
using System.Collections.Generic;

namespace Spring.Social.Dropbox.Api
{
    public class Entry
    {
        public string Name { get; set; }
        public string Path { get; set; }
        public bool IsDirectory { get; set; }
        public long Bytes { get; set; }
        public DateTime ModifiedDate { get; set; }
        public IList<Entry> Contents { get; set; }
    }
}
