/*
 * Folder form of the item summary with no fields of its own. The third constructor turns an item
 * already parsed, such as a collection entry, into a folder by copying each of its values.
 */
using Newtonsoft.Json.Linq;

namespace Net.Tortevik.Destination.Boxcom.Business
{
    /// <summary>
    /// Represents an information about folder.
    /// </summary>
    public class BoxFolderMiniInfo : BoxItemMiniInfo
    {
        public BoxFolderMiniInfo(string data) : base(data)
        { }

        public BoxFolderMiniInfo(JObject data) : base(data)
        { }

        public BoxFolderMiniInfo(BoxItemMiniInfo info)
            : base(info, info.SequenceId, info.ETag, info.CreatedAt, info.ModifiedAt,
                   info.Size, info.Parent, info.Status, info.PathCollection)
        { }
    }
}
