/*
 * Checks the menu's leaderboards against a local GameServer that the constructor seeds with 1300
 * distance rows and one game-time row. Each test builds a fresh MenuScene pointed at the server's
 * Url and opens the leaderboard sheet through Open, which waits until the first board stops
 * loading. The tests then read row labels, the index range held by each board's Wrap, paging when
 * scrolling near the end, the case where the server has gone away, and the Show Me / Show Top
 * toggle. Dispose shuts the server down after each test.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class LeaderboardTests : IDisposable {
    readonly GameServer _server = new GameServer(0, "o");
    readonly MenuScene _scene;
    readonly LeaderboardManager _boards;

    public LeaderboardTests() {
        TestHost.Start();
        List<KeyValuePair<string, long>> rows = new List<KeyValuePair<string, long>>();
        // Scores fall by 1000 per row from 2000345, so row i is named P plus a four-digit index
        // and ranks i + 1; for example, P0003 scores 2000345 - 3000 = 1997345 and ranks 4th.
        for (int i = 0; i < 1300; i++) rows.Add(new KeyValuePair<string, long>("P" + i.ToString("0000"), 2000345 - i * 1000));
        _server.SetBoard("leaderboard/distance", rows);
        // 3725 seconds is 1 h, 2 min and 5 s (3600 + 120 + 5), which the game-time test expects to
        // see as 01:02:05.
        _server.SetBoard("leaderboard/gametime", new[] { new KeyValuePair<string, long>("P0000", 3725) });
        _scene = new MenuScene(_server.Url, "o");
        _boards = _scene.Menu.Leaderboards;
    }

    public void Dispose() {
        _server.Dispose();
    }

    /// <summary>
    /// Row and label are child positions under the board's Wrap, not ranks, so after scrolling a
    /// low child index can hold a later rank (child 7 shows rank 24 below).
    /// </summary>
    static string Row(Leaderboard board, int row, int label) {
        return board.Wrap.transform.GetChild(row).GetChild(label).GetComponent<UILabel>().text;
    }

    void Open() {
        _scene.Show(_boards.transform.parent.GetComponent<MenuSheet>());
        // Only the first board's Loading object is awaited; the second board is loaded later by
        // centring on it.
        _scene.StepUntil(() => !_boards.Leaderboards[0].Loading.activeSelf);
    }

    [Fact]
    public void CentredBoardLoadsRowsAndAsksForMoreAtItsEnd() {
        LocalPlayer.Instance().ActiveProfile.ID = 7;
        LocalPlayer.Instance().ActiveProfile.Name = "P0003";
        Open();
        Leaderboard distance = _boards.Leaderboards[0];
        Assert.Equal("1. P0000", Row(distance, 0, 0));
        Assert.Equal("2000km 345m", Row(distance, 0, 1));
        // The row whose name matches the active profile's name is wrapped in colour markup.
        Assert.Equal("[ffff00]4. P0003[-]", Row(distance, 3, 0));
        // The first page fills indexes 0 to 23, and the game-time board, not yet loaded, still
        // reports -1.
        Assert.Equal(23, distance.Wrap.maxIndex);
        Assert.Equal(-1, _boards.Leaderboards[1].Wrap.maxIndex);

        // Scrolling to index 16 asks for the next page, which extends maxIndex by another 24 rows
        // to 47.
        distance.Wrap.ScrollToIndex(16);
        _scene.StepUntil(() => distance.Wrap.maxIndex == 47);
        Assert.Equal("24. P0023", Row(distance, 7, 0));

        // With the server gone, a scroll near the end still shows Loading, and once the request
        // fails Loading clears and no rows are added.
        _server.Dispose();
        distance.Wrap.ScrollToIndex(40);
        Assert.True(distance.Loading.activeSelf);
        _scene.StepUntil(() => !distance.Loading.activeSelf);
        Assert.Equal(47, distance.Wrap.maxIndex);
    }

    [Fact]
    public void GameTimeShowsHoursMinutesSeconds() {
        Open();
        // Centring the carousel on the second board is what starts its load.
        _boards.CoC.CenterOn(_boards.Leaderboards[1].transform);
        _scene.StepUntil(() => _boards.Leaderboards[1].Wrap.maxIndex == 0);
        Assert.Equal("01:02:05", Row(_boards.Leaderboards[1], 0, 1));
    }

    [Fact]
    public void ShowMeCentresTheWindowOnThePlayerAndShowTopGoesBack() {
        Open();
        Leaderboard distance = _boards.Leaderboards[0];
        Host.Tap(distance.ShowMe);
        // The tap is expected to leave the label as Show Me while the local profile has no server
        // profile behind it.
        Assert.Equal("Show Me", distance.ShowMe.text);

        // Registers a profile on the server directly and names it P1200, so the local profile can
        // take ID 1 and that name.
        ProfileSyncTests.Post(_server, "/ptsauth/save/", "uniqueid", "");
        ProfileSyncTests.Post(_server, "/ptsauth/save/", "id", "1", "name", "P1200");
        LocalPlayer.Instance().ActiveProfile.ID = 1;
        LocalPlayer.Instance().ActiveProfile.Name = "P1200";
        Host.Tap(distance.ShowMe);
        Assert.Equal("Show Top", distance.ShowMe.text);
        _scene.StepUntil(() => !distance.Loading.activeSelf);
        Assert.Equal("[ffff00]1201. P1200[-]", Row(distance, 0, 0));
        // The loaded window is expected to start at 988 (1188 - 200), which puts the player's row
        // at rank 1201 first among the Wrap's children.
        Assert.Equal(1188 - 200, distance.Wrap.minIndex);

        // A third tap switches back to the top of the board.
        Host.Tap(distance.ShowMe);
        _scene.StepUntil(() => !distance.Loading.activeSelf);
        Assert.Equal("1. P0000", Row(distance, 0, 0));
    }
}
