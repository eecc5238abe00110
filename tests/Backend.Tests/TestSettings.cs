using System.Configuration;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Xunit;

// The settings dialogs share one WinForms thread and the tests share the process's appSettings: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Backend.Tests
{
    /// <summary>
    /// Sets an appSettings key of the running test process, as a host program's config file would,
    /// so that the code's addresses point at the servers the tests start.
    /// </summary>
    internal static class TestSettings
    {
        /// <summary>
        /// A port of 127.0.0.1 that no one listens on, for a server a fixture starts.
        /// </summary>
        internal static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        internal static void Set(string key, string value)
        {
            var config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            config.AppSettings.Settings.Remove(key);
            config.AppSettings.Settings.Add(key, value);
            config.Save(ConfigurationSaveMode.Modified);
            ConfigurationManager.RefreshSection("appSettings");
            // Mono's RefreshSection keeps the configuration it read first: drop it, so that the next
            // read loads the saved file.
            var system = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.Static | BindingFlags.NonPublic)?.GetValue(null);
            system?.GetType().GetField("cfg", BindingFlags.Instance | BindingFlags.NonPublic)?.SetValue(system, null);
        }
    }
}
