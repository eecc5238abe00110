/*
 * Parses "path_collection", the chain of folders above an item, into folder summaries and a total
 * count.
 */
using Net.Tortevik.Destination.Boxcom.Resources;
using Newtonsoft.Json.Linq;

namespace Net.Tortevik.Destination.Boxcom.Business
{
    public class PathCollection
    {
        public PathCollection(string data) : this(JObject.Parse(data))
        { }

        public PathCollection(JObject data)
        {
            TotalCount = data.GetIntValue("total_count");
            var entriesToken = data.GetPropertyValue<JArray>("entries", null);
            Entries = entriesToken == null ? null : GetEntries(entriesToken);
        }

        /// <summary>
        /// Unlike MiniItemCollection, this does not check for null, so each path entry is expected
        /// to be a JSON object.
        /// </summary>
        private static BoxFolderMiniInfo[] GetEntries(JArray array)
        {
            var items = new BoxFolderMiniInfo[array.Count];
            for (var i = 0; i < array.Count; i++)
            {
                var itemToken = array[i].Value<JObject>();
                items[i] = new BoxFolderMiniInfo(itemToken);
            }
            return items;
        }

        public int? TotalCount { get; private set; }

        public BoxFolderMiniInfo[] Entries { get; private set; }
    }
}
