// Stand-in for the QUAVITOR PHP backend, as a console program:
// `QuavitorServer [PORT] [DATA-FILE]` serves http://127.0.0.1:PORT/ (0 or none = a free port), prints that base URL,
// and runs until standard input closes or Ctrl+C.
using System;
using System.Threading;

namespace QuavitorServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = 0;
            if (args.Length > 0 && !int.TryParse(args[0], out port))
            {
                Console.Error.WriteLine("uso: QuavitorServer [porta] [ficheiro-de-dados]");
                return 2;
            }

            using (BackendServer server = BackendServer.Start(port, args.Length > 1 ? args[1] : null))
            {
                Console.WriteLine(server.BaseUrl);

                var fim = new ManualResetEventSlim();
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; fim.Set(); };
                var leitor = new Thread(() =>
                {
                    while (Console.In.ReadLine() != null) { }
                    fim.Set();
                });
                leitor.IsBackground = true;
                leitor.Start();

                fim.Wait();
            }
            return 0;
        }
    }
}
