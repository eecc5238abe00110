/*
 * Parses the fields common to Box files and folders out of a JSON object. A nested "parent" object
 * becomes a BoxFolderMiniInfo, so the parent chain is parsed as deep as the JSON goes.
 */
using System;
using Net.Tortevik.Destination.Boxcom.Resources;
using Newtonsoft.Json.Linq;

namespace Net.Tortevik.Destination.Boxcom.Business
{
    /// <summary>
    ///     Represents an information about item.
    /// </summary>
    public class BoxItemMiniInfo : ElementInfo
    {
        public BoxItemMiniInfo(string data) : this(JObject.Parse(data))
        { }

        /// <summary>
        /// A missing string property gives an empty string, while a missing date or size gives
        /// null. For example, "size": "2048" becomes 2048, and a missing or non-numeric size
        /// becomes null.
        /// </summary>
        public BoxItemMiniInfo(JObject data) : base(data)
        {
            SequenceId = data.GetPropertyValue("sequence_id", string.Empty);
            ETag = data.GetPropertyValue("etag", string.Empty);
            CreatedAt = data.GetDateTimeValue("created_at");
            ModifiedAt = data.GetDateTimeValue("modified_at");
            Size = data.GetLongValue("size");
            var parentFolderToken = data.GetPropertyValue<JObject>("parent", null);
            Parent = parentFolderToken == null ? null : new BoxFolderMiniInfo(parentFolderToken);
            Status = data.GetPropertyValue("item_status", string.Empty);
            var pathCollectionToken = data.GetPropertyValue<JObject>("path_collection", null);
            PathCollection = pathCollectionToken == null ? null : new PathCollection(pathCollectionToken);
        }

        /// <summary>
        /// Builds an item without JSON: type, id and name come from the given element, and every
        /// other value is taken as passed, with nulls kept as they are.
        /// </summary>
        public BoxItemMiniInfo(ElementInfo info, string sequenceId, string eTag, DateTime? createdAt,
                               DateTime? modifiedAt, long? size, BoxFolderMiniInfo parent, string status,
                               PathCollection pathCollection)
            : base(info.Type, info.Id, info.Name)
        {
            SequenceId = sequenceId;
            ETag = eTag;
            CreatedAt = createdAt;
            ModifiedAt = modifiedAt;
            Size = size;
            Parent = parent;
            Status = status;
            PathCollection = pathCollection;
        }


        public string SequenceId { get; private set; }
        public string ETag { get; private set; }
        public DateTime? CreatedAt { get; private set; }
        public DateTime? ModifiedAt { get; private set; }
        public long? Size { get; private set; }
        public BoxFolderMiniInfo Parent { get; private set; }
        public string Status { get; private set; }
        public PathCollection PathCollection { get; private set; }
    }
}
