/*
 * Base entity whose Id is read from the "id" property of SkyDrive JSON, or empty when that
 * property is absent; ToString shows it as "Id: <value>".
 */
using Newtonsoft.Json.Linq;

namespace Net.Tortevik.Destination.SkyDrive.Business
{
    public class SkyDriveEntity
    {
        public SkyDriveEntity()
        {
        }

        public SkyDriveEntity(string data)
            : this(JObject.Parse(data))
        {
        }

        public SkyDriveEntity(JObject data)
        {
            Id = data.GetPropertyValue("id", string.Empty);
        }

        public string Id { get; set; }

        public override string ToString()
        {
            return string.Format("Id: {0}", Id);
        }
    }
}
