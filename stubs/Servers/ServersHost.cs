// Starts the stand-ins for the program's servers from the command line, each on 127.0.0.1 at the port it is given
// (the ports the program's settings name), until Ctrl+C:
//   dotnet run --project stubs -- backend <port>
//   dotnet run --project stubs -- update <port> <folder with version_manifest.json and the installers>
using System;
using System.Threading;

namespace Stubs.Servers
{
    public static class ServersHost
    {
        public static int Main(string[] args)
        {
            IDisposable server;
            if (args.Length == 2 && args[0] == "backend")
            {
                var backend = new BackendServer(int.Parse(args[1]));
                backend.Start();
                server = backend;
            }
            else if (args.Length == 3 && args[0] == "update")
            {
                server = new UpdateServer(args[2], int.Parse(args[1])).Start();
            }
            else
            {
                Console.Error.WriteLine("usage: backend <port> | update <port> <folder>");
                return 2;
            }

            using var stopped = new ManualResetEventSlim();
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                stopped.Set();
            };
            Console.WriteLine($"{args[0]} stand-in listening on 127.0.0.1:{args[1]}");
            stopped.Wait();
            server.Dispose();
            return 0;
        }
    }
}
