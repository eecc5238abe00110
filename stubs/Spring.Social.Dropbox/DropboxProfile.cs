// Stands in for Spring.Social.Dropbox's account profile: the signed-in account's name and e-mail.
namespace Spring.Social.Dropbox.Api
{
    public class DropboxProfile
    {
        public string DisplayName { get; set; }
        public string Email { get; set; }
    }
}
