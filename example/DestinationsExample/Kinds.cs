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
        internal static readonly Dictionary<string, Func<IDestinationConfiguration>> All =
            new Dictionary<string, Func<IDestinationConfiguration>>
            {
                { "folder", () => new Net.Tortevik.Destination.Folder.FolderDestinationConfiguration(new Guid("0f0a1d3e-0000-4000-8000-000000000001")) },
            };
    }
}
