// Stand-in for the game's web service and asset CDN: command-line entry, `dotnet run -- [PORT]`.
namespace Portal
{
    static class Program
    {
        static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8080;
            var server = new PortalServer();
            server.Start(port);
            Console.WriteLine("Portal listening on " + server.BaseUrl + "/");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
