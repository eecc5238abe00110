// Stands in for Google.Apis.Drive.v2.Data: the File, ParentReference, About and FileList
// resources of Drive API v2 (the fields the Google Drive destination reads and sets).
using System.Collections.Generic;

namespace Google.Apis.Drive.v2.Data
{
    public class File
    {
        public string Id { get; set; }
        public string ETag { get; set; }
        public string Kind { get; set; }
        public string SelfLink { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string MimeType { get; set; }
        public string OriginalFilename { get; set; }
        public string FileExtension { get; set; }
        /// <summary>Size in bytes, as a decimal string; none for folders.</summary>
        public string FileSize { get; set; }
        /// <summary>RFC 3339 date-time.</summary>
        public string CreatedDate { get; set; }
        /// <summary>RFC 3339 date-time.</summary>
        public string ModifiedDate { get; set; }
        public List<ParentReference> Parents { get; set; }
        public LabelsData Labels { get; set; }

        public class LabelsData
        {
            public bool? Trashed { get; set; }
        }
    }

    public class ParentReference
    {
        public string Id { get; set; }
        public string ETag { get; set; }
        public string Kind { get; set; }
        public string SelfLink { get; set; }
        public bool? IsRoot { get; set; }
    }

    public class About
    {
        public string RootFolderId { get; set; }
        /// <summary>Bytes, as a decimal string.</summary>
        public string QuotaBytesTotal { get; set; }
        /// <summary>Bytes used by all files, as a decimal string.</summary>
        public string QuotaBytesUsedAggregate { get; set; }
    }

    public class FileList
    {
        public IList<File> Items { get; set; }
        public string NextPageToken { get; set; }
    }
}
