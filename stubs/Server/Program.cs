// Starts the game server's stand-in: dotnet run --project stubs/Server [port] [offset] [boards]
// (or GAME_SERVER_PORT / GAME_SERVER_OFFSET); boards is a JSON file of each board's rows,
// { "board": [["name", value], ...] }. It serves until stopped.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Threading;

public static class ServerProgram {
    public static void Main(string[] args) {
        string port = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("GAME_SERVER_PORT") ?? "8085";
        string offset = args.Length > 1 ? args[1] : Environment.GetEnvironmentVariable("GAME_SERVER_OFFSET") ?? "dev-offset";
        using (GameServer server = new GameServer(int.Parse(port), offset)) {
            if (args.Length > 2) {
                foreach (JsonProperty board in JsonDocument.Parse(File.ReadAllText(args[2])).RootElement.EnumerateObject()) {
                    List<KeyValuePair<string, long>> rows = new List<KeyValuePair<string, long>>();
                    foreach (JsonElement row in board.Value.EnumerateArray()) rows.Add(new KeyValuePair<string, long>(row[0].GetString(), row[1].GetInt64()));
                    server.SetBoard(board.Name, rows);
                }
            }
            Console.WriteLine("Game server stand-in on " + server.Url);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
