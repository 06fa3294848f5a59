/// <summary>
/// Formats a distance value as kilometres and metres, e.g. 12345 becomes 12km 345m.
/// </summary>
public class LeaderboardDistance : Leaderboard {

    protected override string FormatValue(object value) {
        long dist = (long)value;
        long km = dist / 1000;
        return km.ToString() + "km " + (dist % 1000).ToString() + "m";
    }
}
