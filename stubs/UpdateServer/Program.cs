// Stands in for the product's update server: the command-line start of LocalUpdateServer.
using System;
using System.Threading;

namespace UpdateServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = 5123;
            string version = null, zip = null, desc = null;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--port": port = int.Parse(args[i + 1]); break;
                    case "--version": version = args[i + 1]; break;
                    case "--zip": zip = args[i + 1]; break;
                    case "--desc": desc = args[i + 1]; break;
                    default: Console.Error.WriteLine("unknown option " + args[i]); return 2;
                }
            }
            if (version == null || zip == null)
            {
                Console.Error.WriteLine("usage: UpdateServer --port PORT(0: a free one) --version X.Y.Z --zip FILE.zip [--desc TEXT]");
                return 2;
            }

            LocalUpdateServer server = new LocalUpdateServer { Log = Console.Out };
            server.Start(port, version, zip, desc);
            Console.WriteLine("listening on " + server.Url);
            ManualResetEventSlim stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
            AppDomain.CurrentDomain.ProcessExit += (s, e) => stop.Set();
            stop.Wait();
            server.Stop();
            return 0;
        }
    }
}
