/// <summary>
/// The rows a leaderboard request asks for: Count rows from rank index Offset.
/// </summary>
public class LeaderboardRequestContext {
    public int Count;
    public int Offset;
}
