// Start of the game-server stand-in: `dotnet run --project stubs/GameServer [-- --port N]`.
using System;
using System.Globalization;

namespace GameServer;

static class Program
{
    static void Main(string[] args)
    {
        int port = 49863;
        int at = Array.IndexOf(args, "--port");
        if (at >= 0 && at + 1 < args.Length)
            port = int.Parse(args[at + 1], CultureInfo.InvariantCulture);
        else if (int.TryParse(Environment.GetEnvironmentVariable("PORT"), out int envPort))
            port = envPort;
        using GameServerHost host = GameServerHost.Start(port);
        Console.WriteLine("[GameServer] listening on " + host.BaseUrl + " (Ctrl+C stops)");
        host.WaitForShutdownAsync().GetAwaiter().GetResult();
    }
}
