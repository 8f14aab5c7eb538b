/*
 * Stand-in for tries and tests on this machine: it replaces Google Messages for Web and the paired
 * phone, and the vendor's licence/version service. Starts the stand-in server from the command line
 * (--port, --version, --qr-lifetime), prints its base URL and runs until killed.
 */
using System;
using System.Threading;

namespace StandIn
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            int port = 8700, qrLifetime = 60;
            string version = "1.0.0";
            for (int i = 0; i < args.Length; i += 2)
            {
                string? value = i + 1 < args.Length ? args[i + 1] : null;
                if (value == null || (args[i] != "--port" && args[i] != "--version" && args[i] != "--qr-lifetime"))
                {
                    Console.Error.WriteLine("Usage: StandIn.exe [--port N] [--version V] [--qr-lifetime SECONDS]");
                    return 2;
                }
                if (args[i] == "--port") port = int.Parse(value);
                else if (args[i] == "--version") version = value;
                else qrLifetime = int.Parse(value);
            }

            var server = new StandInServer(port, version, qrLifetime);
            server.Start();
            Console.WriteLine(server.BaseUrl);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
