/*
 * Turns a folder's "item_collection" JSON into a page of entries along with its total count,
 * offset and limit. Total, offset and limit are null when absent.
 */
using Newtonsoft.Json.Linq;

namespace Net.Tortevik.Destination.Boxcom.Business
{
    public class MiniItemCollection
    {
        public MiniItemCollection(string data) : this(JObject.Parse(data))
        { }

        public MiniItemCollection(JObject data)
        {
            TotalCount = data.GetIntValue("total_count");
            var entriesToken = data.GetPropertyValue<JArray>("entries", null);
            Entries = entriesToken == null ? null : GetEntries(entriesToken);
            Offset = data.GetIntValue("offset");
            Limit = data.GetIntValue("limit");
        }

        /// <summary>
        /// Each slot keeps its position in the array; an element that is not an object leaves null
        /// in its slot, so callers must skip null entries.
        /// </summary>
        private static BoxItemMiniInfo[] GetEntries(JArray array)
        {
            var items = new BoxItemMiniInfo[array.Count];
            for (var i = 0; i < array.Count; i++)
            {
                var itemToken = array[i].Value<JObject>();
                items[i] = itemToken == null ? null : new BoxItemMiniInfo(itemToken);
            }
            return items;
        }

        public int? TotalCount { get; private set; }
        public BoxItemMiniInfo[] Entries { get; private set; }

        public int? Offset { get; private set; }

        public int? Limit { get; private set; }
    }
}
