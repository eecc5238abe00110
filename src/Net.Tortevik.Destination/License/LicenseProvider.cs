using Net.Tortevik.Destination.Resources;

namespace Net.Tortevik.Destination.License
{
    /// <summary>
    /// Names the licence levels 0 to 4 for the messages of the licence checks; it grants nothing.
    /// </summary>
    public static class LicenseProvider
    {
        public static string GetLicenseName(int level)
        {
            switch (level)
            {
                case 0: return Strings.VersionNameFree;
                case 1: return Strings.VersionNameLite;
                case 2: return Strings.VersionNameStandard;
                case 3: return Strings.VersionNameProfessional;
                case 4: return Strings.VersionNameLifetime;
                default: return level.ToString();
            }
        }
    }
}
