// Stand-in of the maker's cloud REST service: the program that runs it on 127.0.0.1 until it is stopped (Ctrl+C).
using System;
using System.Threading;

namespace CloudServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = 5080;
            int at = Array.IndexOf(args, "--port");
            if (at >= 0 && at + 1 < args.Length)
            {
                port = int.Parse(args[at + 1]);
            }
            Cloud cloud = new Cloud();
            cloud.Log = line => Console.WriteLine(line);
            Console.WriteLine("Cloud stand-in listening on " + cloud.Start(port));
            Console.WriteLine("GAME_HOST_MAP='" + cloud.HostMap() + "'");
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
