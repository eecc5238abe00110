/*
 * Event data holding a configuration, a property type and its DefaultConfigurationAttribute, all
 * fixed at construction; Value is the only member writable afterwards, left for handlers to fill.
 */
using Net.Tortevik.Destination.Core;
namespace Net.Tortevik.Destination.Settings.Defaults
{
	public class RestorePropertyEventArgs: System.EventArgs
	{
		public RestorePropertyEventArgs(IDestinationConfiguration configuration, System.Type propertyType, DefaultConfigurationAttribute configurationAttribute)
		{
			Configuration = configuration;
			PropertyType = propertyType;
			ConfigurationAttribute = configurationAttribute;
		}

		public object Value { get; set; }
		public System.Type PropertyType { get; private set; }
		public DefaultConfigurationAttribute ConfigurationAttribute { get; private set; }
		public IDestinationConfiguration Configuration { get; private set; }
	}
}
