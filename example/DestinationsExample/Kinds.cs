/*
 * Maps each kind name accepted on the command line to a factory for that destination's
 * configuration. Each call of a factory creates a new configuration, always with the same fixed
 * DestinationId for its kind, so every run of a kind works with the same id.
 */
using System;
using System.Collections.Generic;
using Net.Tortevik.Destination.Core;

namespace DestinationsExample
{
    /// <summary>
    /// The destination kinds of the example, each with the fixed DestinationId of its configuration.
    /// </summary>
    internal static class Kinds
    {
        /// <summary>
        /// Keys are matched case-sensitively by the default string comparer. A kind added here also
        /// shows up in the usage text, which lists these keys.
        /// </summary>
        internal static readonly Dictionary<string, Func<IDestinationConfiguration>> All =
            new Dictionary<string, Func<IDestinationConfiguration>>
            {
                { "folder", () => new Net.Tortevik.Destination.Folder.FolderDestinationConfiguration(new Guid("0f0a1d3e-0000-4000-8000-000000000001")) },
                { "ftp", () => new Net.Tortevik.Destination.FTP.FtpDestinationConfiguration(new Guid("0f0a1d3e-0000-4000-8000-000000000004")) },
                { "dropbox", () => new Net.Tortevik.Destination.Dropbox.DropboxDestinationConfiguration(new Guid("0f0a1d3e-0000-4000-8000-000000000003")) },
                { "box", () => new Net.Tortevik.Destination.Boxcom.BoxcomDestinationConfiguration(new Guid("0f0a1d3e-0000-4000-8000-000000000006")) },
                { "azure", () => new Net.Tortevik.Destination.AzureStorage.AzureStorageConfiguration(new Guid("0f0a1d3e-0000-4000-8000-000000000002")) },
                { "googledrive", () => new Com.Tortevik.Destination.GoogleDrive.GoogleDriveDestinationConfiguration(new Guid("0f0a1d3e-0000-4000-8000-000000000005")) },
                { "skydrive", () => new Net.Tortevik.Destination.SkyDrive.SkyDriveDestinationConfiguration(new Guid("0f0a1d3e-0000-4000-8000-000000000008")) },
            };
    }
}
