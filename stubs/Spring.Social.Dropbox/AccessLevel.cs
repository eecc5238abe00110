// Stands in for Spring.Social.Dropbox's AccessLevel: the part of the Dropbox an app may reach.
namespace Spring.Social.Dropbox.Api
{
    public enum AccessLevel
    {
        Full,
        AppFolder
    }
}
