using System;

namespace Net.Tortevik.Destination.Core
{
	/// <summary>
	/// The arguments of query configuration event
	/// </summary>
	public class DestinationConfigurationEventArgs : EventArgs
	{
		/// <summary>
		/// Wraps one configuration being queried; the reference is kept as passed.
		/// </summary>
		public DestinationConfigurationEventArgs(IDestinationConfiguration configuration)
		{
			Configuration = configuration;
		}

		/// <summary>
		/// Queried configuration
		/// </summary>
		public IDestinationConfiguration Configuration { get; private set; }
	}
}
