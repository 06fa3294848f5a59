/*
 * Shows a whole-seconds value as TimeSpan text, e.g. 3725 becomes 01:02:05.
 */
using System;

public class LeaderboardGameTime : Leaderboard {

    protected override string FormatValue(object value) {
        int seconds = (int)(long)value;
        TimeSpan ts = new TimeSpan(0, 0, seconds);
        return ts.ToString();
    }
}
