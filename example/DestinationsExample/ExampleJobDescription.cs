using System;
using System.IO;
using Net.Tortevik.Destination.Core;

namespace DestinationsExample
{
    /// <summary>
    /// The host program's job: no licence level beyond 0, normal mode, no trial; its external data
    /// is kept in a folder of its own so that a sign-in holds for later runs.
    /// </summary>
    public class ExampleJobDescription : JobDescriptionBase
    {
        private readonly string _externalCommonPath;

        public ExampleJobDescription(string externalCommonPath)
        {
            _externalCommonPath = externalCommonPath;
            VendorName = "Back end";
            ProductName = "Destinations Example";
            JobId = new Guid("5d0c5b5e-9a43-4b8e-8d53-5e0b1f0c0001");
            UserId = Environment.UserName;
            LicenseLevel = 0;
            ExecutionMode = ApplicationExecutionMode.Normal;
        }

        public static string DefaultExternalCommonPath
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "DestinationsExample"); }
        }

        public override string ExternalCommonPath
        {
            get { return _externalCommonPath; }
        }

        public override void UpdateStatusAsync()
        {
        }
    }
}
