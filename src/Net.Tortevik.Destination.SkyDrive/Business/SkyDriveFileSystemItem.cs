using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Net.Tortevik.Destination.SkyDrive.Business
{
	/// <summary>
	/// http://msdn.microsoft.com/en-us/library/live/hh243648.aspx#filesystem
	/// </summary>
	public class SkyDriveFileSystemItem : SkyDriveEntity
	{
		public SkyDriveFileSystemItem()
		{
		}

		public SkyDriveFileSystemItem(string data)
			: this(JObject.Parse(data))
		{
		}

		/// <exception cref="ArgumentException">Given <see cref="data"/> is not skydrive file/folder information object.</exception>
		public SkyDriveFileSystemItem(JObject data)
			: this(data.Root)
		{
		}

		/// <exception cref="ArgumentException">Given <see cref="data"/> is not skydrive file/folder information object.</exception>
		public SkyDriveFileSystemItem(JToken data)
		{
			// Each absent field falls back to a default: strings become empty, and dates and size
			// become null. Callers can therefore compare Id and Name without null checks.
			JToken idToken = data.SelectToken("id");
			Id = idToken != null ? idToken.Value<string>() : string.Empty;
			JToken nameToken = data.SelectToken("name");
			JToken typeToken = data.SelectToken("type");
			Type = typeToken != null ? typeToken.Value<string>() : string.Empty;
			Name = nameToken != null ? nameToken.Value<string>() : string.Empty;
			JToken createdAtToken = data.SelectToken("created_time");
			CreatedAt = createdAtToken != null ? createdAtToken.Value<DateTime?>() : null;
			JToken updatedAtToken = data.SelectToken("updated_time");
			UpdatedAt = updatedAtToken != null ? updatedAtToken.Value<DateTime?>() : null;
			JToken parentIdToken = data.SelectToken("parent_id");
			ParentId = parentIdToken != null ? parentIdToken.Value<string>() : string.Empty;
			JToken sizeToken = data.SelectToken("size");
			Size = sizeToken != null ? sizeToken.Value<long?>() : null;
		}

		public string Name { get; set; }
		
		/// <summary>
		/// Gets the item type (file or folder).
		/// </summary>
		public string Type { get; set; }

		/// <summary>
		/// Gets the time the item was created
		/// </summary>
		public DateTime? CreatedAt { get; set; }

		/// <summary>
		/// Gets the time the item was last updated. 
		/// </summary>
		public DateTime? UpdatedAt { get; set; }
		
		/// <summary>
		/// Gets the identifier of the folder that contains this item.
		/// </summary>
		/// <remarks>
		/// This property will be set to <see cref="string.Empty"/> for a top-level SkyDrive folder.
		/// </remarks>
		public string ParentId { get; set; }

		/// <summary>
		/// Gets the item size, in bytes.
		/// </summary>
		/// <remarks>
		/// This property will be set to <see cref="null"/> for top-level SkyDrive folder.
		/// </remarks>
		public long? Size { get; set; }

		public override string ToString()
		{
			return string.Format("Id: {0}; Name: \"{1}\"; Type: {2}", Id, Name, Type);
		}
	}

	// http://msdn.microsoft.com/en-us/library/ms132151.aspx#Y494
	internal class SkyDriveFileSystemItemComparer : System.Collections.Generic.IEqualityComparer<SkyDriveFileSystemItem>
	{
		/// <summary>
		/// Two items are equal when their Ids match; this comparer is used to de-duplicate search
		/// results.
		/// </summary>
		public bool Equals(SkyDriveFileSystemItem x, SkyDriveFileSystemItem y)
		{
			if (x == y)
				return true;
			if (x == null || y == null)
				return false;

			return x.Id == y.Id;
		}

		public int GetHashCode(SkyDriveFileSystemItem obj)
		{
			// A null or empty Id hashes to 0, which is consistent with Equals because all such
			// items share the same empty or null Id.
			if (String.IsNullOrEmpty(obj.Id))
			{
				return 0;
			}
			return obj.Id.GetHashCode();
		}
	}
}
