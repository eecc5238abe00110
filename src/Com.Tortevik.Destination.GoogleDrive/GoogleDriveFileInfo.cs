/*
 * Wraps a Google Drive API File as a remote file info, deriving the inherited Name and Attributes
 * from the file's title and its created and modified date strings each time a different File is
 * assigned.
 */
using System;
using Google.Apis.Drive.v2.Data;
using Net.Tortevik.Destination.Core;

namespace Com.Tortevik.Destination.GoogleDrive
{
    /// <summary>
    /// Implementation of IRemoteFileInfo for Google Drive
    /// </summary>
    internal class GoogleDriveFileInfo : DefaultRemoteFileInfo
    {
        private File _file;

        /// <summary>
        /// Constructor
        /// </summary>
        internal GoogleDriveFileInfo(File file)
        {
            // Goes through the private setter rather than the field so Name and Attributes are
            // filled at construction; a null file leaves them unset, since null equals the initial
            // field.
            File = file;
        }

        /// <summary>
        /// Gets or private File
        /// </summary>
        internal File File
        {
            get { return _file; }
            private set
            {
                // Assigning an equal File again skips recomputing Name and Attributes.
                if (_file != value)
                {
                    _file = value;

                    Name = _file.Title;
                    // A null or empty date string becomes DateTime.MinValue; any other string is
                    // parsed with DateTime.Parse.
                    Attributes = new DefaultRemoteFileAttributes
                                     {
                                         CreatedDateTime =
                                             string.IsNullOrEmpty(_file.CreatedDate)
                                                 ? DateTime.MinValue
                                                 : DateTime.Parse(_file.CreatedDate),
                                         UpdatedDateTime =
                                             string.IsNullOrEmpty(_file.ModifiedDate)
                                                 ? DateTime.MinValue
                                                 : DateTime.Parse(_file.ModifiedDate)
                                     };
                }
            }
        }
    }
}
