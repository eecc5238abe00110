// Stands in for the Box API: starts BoxApiServer on 127.0.0.1 at the port given on the command line.
using System;
using System.IO;
using System.Threading;

namespace BoxApi
{
    internal static class Program
    {
        /// <summary>BoxApi.exe &lt;port&gt; [&lt;data folder&gt;]; the data folder defaults to a new temporary one.</summary>
        private static int Main(string[] args)
        {
            int port;
            if (args.Length < 1 || !int.TryParse(args[0], out port))
            {
                Console.WriteLine("BoxApi <port> [<data folder>]");
                return 1;
            }
            var dataFolder = args.Length > 1 ? args[1] : Path.Combine(Path.GetTempPath(), "BoxApi-" + Guid.NewGuid().ToString("N"));
            var server = new BoxApiServer(port, dataFolder);
            server.Start();
            Console.WriteLine("Box API stand-in on http://127.0.0.1:{0}/ (files in {1})", port, server.FilesFolder);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
