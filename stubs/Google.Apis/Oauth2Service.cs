// Stands in for Google.Apis.Oauth2.v2 (Oauth2Service, its Userinfo resource, the Userinfo data):
// the signed-in account's profile, as the local drive keeps it.
using Google.Apis.Services;
using Google.Apis.Util;

namespace Google.Apis.Oauth2.v2
{
    /// <summary>
    /// Answers userinfo requests after the local access-token check. The profile carries only the
    /// account name, whereas Google's also has the account id and other fields.
    /// </summary>
    public class Oauth2Service : BaseClientService
    {
        public Oauth2Service(Initializer initializer) : base(initializer)
        {
            Userinfo = new UserinfoResource(this);
        }

        public UserinfoResource Userinfo { get; private set; }

        public enum Scopes
        {
            [StringValue("https://www.googleapis.com/auth/userinfo.profile")]
            UserinfoProfile
        }
    }

    public class UserinfoResource
    {
        private readonly Oauth2Service _service;

        internal UserinfoResource(Oauth2Service service)
        {
            _service = service;
        }

        public GetRequest Get()
        {
            return new GetRequest(_service);
        }

        public class GetRequest
        {
            private readonly Oauth2Service _service;

            internal GetRequest(Oauth2Service service)
            {
                _service = service;
            }

            public Data.Userinfo Fetch()
            {
                return new Data.Userinfo { Name = _service.Authorize().AccountName };
            }
        }
    }
}

namespace Google.Apis.Oauth2.v2.Data
{
    public class Userinfo
    {
        public string Name { get; set; }
    }
}
