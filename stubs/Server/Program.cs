// Starts the game server's stand-in: dotnet run --project stubs/Server [port] [offset]
// (or GAME_SERVER_PORT / GAME_SERVER_OFFSET); it serves until stopped.
using System;
using System.Threading;

public static class ServerProgram {
    public static void Main(string[] args) {
        string port = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("GAME_SERVER_PORT") ?? "8085";
        string offset = args.Length > 1 ? args[1] : Environment.GetEnvironmentVariable("GAME_SERVER_OFFSET") ?? "dev-offset";
        using (GameServer server = new GameServer(int.Parse(port), offset)) {
            Console.WriteLine("Game server stand-in on " + server.Url);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
