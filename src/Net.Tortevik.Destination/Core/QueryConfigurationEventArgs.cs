/*
 * Event arguments that carry a list of destination configurations; the list reference is stored as
 * given, so anything a handler adds is seen by whoever raised the event.
 */
using System;
using System.Collections.Generic;

namespace Net.Tortevik.Destination.Core
{
    /// <summary>
    /// The arguments of query configuration event
    /// </summary>
    internal class QueryConfigurationEventArgs : EventArgs
    {
        internal QueryConfigurationEventArgs(List<IDestinationConfiguration> configurations)
        {
            Configurations = configurations;
        }

        internal List<IDestinationConfiguration> Configurations { get; private set; }
    }
}
