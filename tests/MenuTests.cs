/*
 * Checks menu start-up and save handling across runs, the order of sheet lifecycle callbacks as
 * Next and Prev move between sheets, and the notification queue. _dir keeps the directory from
 * TestHost.Start so that NewRun can start a later run over the same saved files. RecordingSheet
 * logs each callback into a shared list, so one test can compare the full sequence for two linked
 * sheets. Notifications are checked for showing one at a time, with priority messages placed ahead
 * of queued ones.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class MenuTests {
    readonly string _dir;

    public MenuTests() {
        _dir = TestHost.Start();
    }

    [Fact]
    public void MenuStartsNewProfileOrLoadsSaveOncePerRun() {
        MenuScene scene = new MenuScene();
        LocalPlayer local = LocalPlayer.Instance();
        // In a fresh run, building the menu writes a save and marks it loaded, and only the first
        // sheet is active.
        Assert.True(PlayerPrefs.HasKey("save"));
        Assert.True(local.SaveGameLoaded);
        Assert.Equal(new[] { scene.Menu.Sheets[0] }, System.Array.FindAll(scene.Menu.Sheets, s => s.gameObject.activeSelf));
        local.XP = 500;
        local.Save(Scenes.GameData);

        // A new run over the same directory loads the saved XP of 500 when the menu is built.
        TestHost.NewRun(_dir);
        new MenuScene();
        local = LocalPlayer.Instance();
        Assert.Equal(500, local.XP);

        // Loading the Menu scene again within the same run must not reload the save, so the XP set
        // here survives.
        local.XP = 1;
        Host.LoadScene("Menu");
        Host.Run(0.5f);
        Assert.Equal(1, local.XP);
    }

    /// <summary>
    /// Each override calls the base method first and then logs; ActivateSheet also checks that the
    /// sheet is not yet visible when activation begins.
    /// </summary>
    class RecordingSheet : MenuSheet {
        public List<string> Log;
        public bool Visible { get { return _sheetVisible; } }
        public override void ActivateSheet() { base.ActivateSheet(); Log.Add(name + " in"); Assert.False(_sheetVisible); }
        public override void OnFadeInStarted() { base.OnFadeInStarted(); Log.Add(name + " fade in"); }
        public override void OnFadeInCompleted() { base.OnFadeInCompleted(); Log.Add(name + " shown"); }
        public override void OnFadeOutStarted() { base.OnFadeOutStarted(); Log.Add(name + " fade out"); }
        public override void DeactivateSheet() { base.DeactivateSheet(); Log.Add(name + " out"); }
    }

    [Fact]
    public void NextAndPrevFadeSheetsInOrderAndLastNextStartsTheLevel() {
        List<string> log = new List<string>();
        MainMenuManager menu = null;
        Scenes.Register();
        // The factory runs on each Menu load and replaces the menu's sheets with two recording
        // sheets linked to each other.
        Host.RegisterScene("Menu", () => {
            menu = Scenes.Menu();
            RecordingSheet a = new GameObject("A").AddComponent<RecordingSheet>();
            RecordingSheet b = new GameObject("B").AddComponent<RecordingSheet>();
            a.Log = b.Log = log;
            a.NextSheet = b;
            b.PrevSheet = a;
            menu.Sheets = new MenuSheet[] { a, b };
        });
        Host.LoadScene("Menu");
        // Half a second is enough for the first sheet to fade in; each transition below gets 0.6
        // s.
        Host.Run(0.5f);
        RecordingSheet first = (RecordingSheet)menu.Sheets[0], second = (RecordingSheet)menu.Sheets[1];
        Assert.True(first.Visible);

        first.OnNextButton();
        Host.Run(0.6f);
        second.OnPrevButton();
        Host.Run(0.6f);
        // The outgoing sheet fades out and is deactivated before the incoming sheet is activated
        // and fades in.
        Assert.Equal(new List<string> {
            "A in", "A fade in", "A shown",
            "A fade out", "A out", "B in", "B fade in", "B shown",
            "B fade out", "B out", "A in", "A fade in", "A shown"
        }, log);
        Assert.False(second.gameObject.activeSelf);

        // With no NextSheet, Next loads the LevelLoader scene after one step, once NextLevelName
        // is set.
        first.NextSheet = null;
        PTSGlobals.NextLevelName = "IW_World";
        first.OnNextButton();
        Host.Step();
        Assert.Equal("LevelLoader", Host.Scene);
    }

    [Fact]
    public void NotificationsShowOneAtATime() {
        MenuScene scene = new MenuScene();
        SSNotification n = scene.Menu.Manager.Notification;
        n.Add("one");
        n.Add("two");
        Assert.Equal("one", n.Label.text);
        // The first message lasts about three seconds before the queued one replaces it.
        Host.Run(3.1f);
        Assert.Equal("two", n.Label.text);
        // Cancelling the active message with nothing queued clears the label to an empty string.
        n.CancelActiveMessage(true);
        Assert.Equal(string.Empty, n.Label.text);

        n.Add("three");
        n.Add("four");
        // Messages added with true go ahead of queued normal ones but do not interrupt the current
        // message, so the order is three, now, next, four.
        n.Add("now", true);
        n.Add("next", true);
        Assert.Equal("three", n.Label.text);
        Host.Run(3.1f);
        Assert.Equal("now", n.Label.text);
        n.CancelActiveMessage(true);
        Assert.Equal("next", n.Label.text);
        n.CancelActiveMessage(true);
        Assert.Equal("four", n.Label.text);
    }
}
