// Starts the WSUS stand-in: WsusServer.exe [port] [folder]; port 8530 and the files folder beside the exe by default.
using System;
using System.IO;
using System.Threading;

namespace WsusServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var port = args.Length > 0 ? int.Parse(args[0]) : 8530;
            var folder = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "files");
            using (new WsusStandIn(port, folder))
            {
                Console.WriteLine("WSUS stand-in on http://localhost:{0}/, serving {1}. Press Ctrl+C to stop.", port, folder);
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
