// Stand-in for the platform's REST server: the console program that hosts PlatformServer.Server.
using System;
using System.IO;
using System.Threading;

namespace PlatformServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = 8085;
            string dataDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");
            for (int i = 0; i + 1 < args.Length; i++)
            {
                if (args[i] == "--port")
                {
                    port = int.Parse(args[++i]);
                }
                else if (args[i] == "--data")
                {
                    dataDir = args[++i];
                }
            }

            using (var server = new Server(dataDir))
            {
                server.Start(port);
                Console.WriteLine($"Platform server on {server.ApiUrl}");
                foreach (var (oid, name) in server.Projects)
                {
                    Console.WriteLine($"  project {oid} \"{name}\" token {server.ProjectToken(oid)}");
                }

                // Serves until standard input ends or Ctrl+C.
                var stop = new ManualResetEvent(false);
                Console.CancelKeyPress += (sender, e) =>
                {
                    e.Cancel = true;
                    stop.Set();
                };
                new Thread(() =>
                {
                    while (Console.In.ReadLine() != null)
                    {
                    }
                    stop.Set();
                }) { IsBackground = true }.Start();
                stop.WaitOne();
            }
            return 0;
        }
    }
}
