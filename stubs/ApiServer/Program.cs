// Runs the API stand-in on its own: dotnet run --project stubs/ApiServer [-- --port N]
using System;
using System.Threading;

namespace ApiServer
{
    /// <summary>
    /// Starts ApiStandIn, prints its addresses and each request, and stops on Ctrl+C.
    /// </summary>
    static class Program
    {
        static void Main(string[] args)
        {
            var portIndex = Array.IndexOf(args, "--port");
            var port = portIndex >= 0 && portIndex + 1 < args.Length ? int.Parse(args[portIndex + 1]) : 0;
            using var server = ApiStandIn.Start(port);
            server.Log = Console.WriteLine;
            Console.WriteLine($"API stand-in on {server.BaseUrl} (mobile-apps API: {server.MobileAppsApiBaseUrl}); Ctrl+C stops it.");
            var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (_, e) =>
            {
                e.Cancel = true;
                stop.Set();
            };
            stop.Wait();
        }
    }
}
