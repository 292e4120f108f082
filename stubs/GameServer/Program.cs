// Stand-in for the game's server, not the real one.
// 用法: dotnet run --project stubs/GameServer -- PORT
using System;
using System.Threading;

namespace GameServer;

public static class Program
{
    public static void Main(string[] args)
    {
        int port = args.Length > 0 ? int.Parse(args[0]) : 0;
        Server server = new Server();
        port = server.Start(port);
        Console.WriteLine("listening on 127.0.0.1:" + port);
        Thread.Sleep(Timeout.Infinite);
    }
}
