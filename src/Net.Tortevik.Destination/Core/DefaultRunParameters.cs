/*
 * Run settings holding only a subfolder name, which starts as an empty string rather than null.
 */
namespace Net.Tortevik.Destination.Core
{
    public class DefaultRunParameters : IRunParameters
    {
        public DefaultRunParameters()
        {
            SubFolder = string.Empty;
        }

        /// <summary>
        /// Gets or sets subdirectory
        /// </summary>
        public string SubFolder { get; set; }
    }
}
