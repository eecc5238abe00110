/*
 * Parses a listing response by passing each element of its "data" array through the transform the
 * caller supplies, collecting the results into Entries.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Net.Tortevik.Destination.SkyDrive.Business
{
	/// <summary>
	/// http://msdn.microsoft.com/en-us/library/live/hh243648.aspx#filesystem_properties
	/// http://msdn.microsoft.com/en-us/library/dn630648.aspx
	/// </summary>
	public class SkyDriveItems<T>
			where T : SkyDriveEntity
	{
		public SkyDriveItems(string data, System.Func<JToken, T> transform)
			: this(JObject.Parse(data), transform)
		{
		}

		/// <exception cref="ArgumentException">Given <see cref="data"/> is not skydrive items information object.</exception>
		public SkyDriveItems(JObject data, System.Func<JToken, T> transform)
		{
			// When "data" is absent, Entries stays null rather than empty, so callers have to
			// check for null as well as for no items.
			JArray files = data.GetPropertyValue("data", (JArray)null);
			if (files != null)
			{
				Entries = files.AsJEnumerable().Select(transform).ToArray();
			}
		}
		
		public T[] Entries { get; private set; }
	}
}
