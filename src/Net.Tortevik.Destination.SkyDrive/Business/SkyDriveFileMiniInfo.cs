/*
 * Holds the short id and name reply returned by an upload; the id is parsed by the SkyDriveEntity
 * base constructor.
 */
using Newtonsoft.Json.Linq;

namespace Net.Tortevik.Destination.SkyDrive.Business
{
	/// <summary>
	/// http://msdn.microsoft.com/en-us/library/dn630647.aspx
	/// </summary>
	public class SkyDriveFileMiniInfo : SkyDriveEntity
	{
		public SkyDriveFileMiniInfo()
		{
		}

		public SkyDriveFileMiniInfo(string data)
			: this(JObject.Parse(data))
		{
		}

		public SkyDriveFileMiniInfo(JObject data)
			: base(data)
		{
			// A missing "name" becomes string.Empty.
			Name = data.GetPropertyValue("name", string.Empty);
		}

		public string Name { get; set; }

		public override string ToString()
		{
			return string.Format("Id: {0}; Name: \"{1}\"", Id, Name);
		}
	}
}
