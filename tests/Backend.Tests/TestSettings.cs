using System.Configuration;

namespace Backend.Tests
{
    /// <summary>
    /// Sets an appSettings key of the running test process, as a host program's config file would,
    /// so that the code's addresses point at the servers the tests start.
    /// </summary>
    internal static class TestSettings
    {
        internal static void Set(string key, string value)
        {
            var config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            config.AppSettings.Settings.Remove(key);
            config.AppSettings.Settings.Add(key, value);
            config.Save(ConfigurationSaveMode.Modified);
            ConfigurationManager.RefreshSection("appSettings");
        }
    }
}
