// Stand-in for the vendor's HTTP back end: starts BackendServer on 127.0.0.1.
// Usage: dotnet run --project stubs/backend -- <port> [aes-key]
namespace backend
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            if (args.Length < 1 || !int.TryParse(args[0], out var port))
            {
                Console.Error.WriteLine("usage: backend <port> [aes-key]");
                Environment.Exit(2);
                return;
            }
            using var server = new BackendServer(port, args.Length > 1 ? args[1] : BackendServer.DefaultAesKey);
            server.Start();
            Console.WriteLine($"back-end stand-in listening on {server.Url}, Ctrl+C to stop");
            var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (s, e) =>
            {
                e.Cancel = true;
                stop.Set();
            };
            stop.Wait();
        }
    }
}
