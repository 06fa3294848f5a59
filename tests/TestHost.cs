// Test helper: a new run of the program for each test (engine stand-in and the game's statics
// fresh, files kept), and the game's content as a scene would hold it.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class TestHost {
    /// <summary>The game's statics as the program starts with them.</summary>
    static readonly Dictionary<FieldInfo, object> Initial = new Dictionary<FieldInfo, object>();

    static TestHost() {
        Type[] statics = { typeof(PTSGlobals), typeof(LocalPlayer), typeof(AchievementManager), typeof(IAPManager), typeof(StaticInterop) };
        foreach (Type t in statics) {
            foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)) {
                if (!f.IsLiteral && !f.IsInitOnly) Initial[f] = f.GetValue(null);
            }
        }
    }

    /// <summary>A new run with an empty data folder; returns the folder.</summary>
    public static string Start() {
        string dir = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
        NewRun(dir);
        return dir;
    }

    /// <summary>The program starts again on the same data folder.</summary>
    public static void NewRun(string dataPath) {
        Host.Reset();
        Host.SetPersistentDataPath(dataPath);
        foreach (KeyValuePair<FieldInfo, object> f in Initial) f.Key.SetValue(null, f.Value);
    }

    /// <summary>Vehicles 1 and 9, each with levels 0, 1, 2 of 11 missions (each unlocking the next) and two upgrades.</summary>
    public static GameDataProperties GameData() {
        GameDataProperties gdp = new GameObject("GameData").AddComponent<GameDataProperties>();
        gdp.Vehicles = new VehicleProperties[] { Vehicle(1), Vehicle(9) };
        return gdp;
    }

    static VehicleProperties Vehicle(int id) {
        VehicleProperties v = new GameObject("Vehicle" + id).AddComponent<VehicleProperties>();
        v.ID = id;
        v.Upgrades = new UpgradeProperties[] { new UpgradeProperties(), new UpgradeProperties() };
        v.Levels = new LevelProperties[3];
        for (int i = 2; i >= 0; i--) {
            v.Levels[i] = Level(i);
            if (i < 2) v.Levels[i].UnlockLevel = v.Levels[i + 1];
        }
        return v;
    }

    public static LevelProperties Level(int id) {
        LevelProperties level = new GameObject("Level" + id).AddComponent<LevelProperties>();
        level.LevelData = new LevelData { LevelID = id, Missions = new MissionData[11] };
        return level;
    }
}

/// <summary>The menu scene as the start builds it, with its notification line watched.</summary>
public class MenuScene {
    public readonly MainMenuManager Menu;
    public readonly List<string> Seen = new List<string>();

    public MenuScene(string serverUrl = null, string offset = null) {
        Scenes.Register();
        Host.LoadScene("Menu");
        Menu = Scenes.MainMenu;
        Menu.API.ServerURL = serverUrl;
        Menu.API.SerialOffset = offset;
        Host.Run(0.5f);
        Settle();
    }

    /// <summary>The sheet fades in and takes input.</summary>
    public void Show(MenuSheet sheet) {
        Menu.Manager.ActivateSheet(sheet);
        Host.Run(0.6f);
    }

    /// <summary>The sheet is shown again, after another, filled in anew; the messages of filling it in are gone.</summary>
    public void Reopen(MenuSheet sheet, MenuSheet other) {
        Show(other);
        Show(sheet);
        Settle();
    }

    /// <summary>Every message has been shown, and none is noted.</summary>
    public void Settle() {
        StepUntil(() => true);
        Seen.Clear();
    }

    public T Sheet<T>() where T : MenuSheet {
        foreach (MenuSheet sheet in Menu.Sheets) if (sheet is T) return (T)sheet;
        return null;
    }

    /// <summary>
    /// Steps frames, noting every message shown, until done (a server reply may take a moment)
    /// and every message has been shown.
    /// </summary>
    public void StepUntil(Func<bool> done) {
        Stopwatch clock = Stopwatch.StartNew();
        while (!done() || Menu.Manager.Notification.Label.text != string.Empty) {
            Assert.True(clock.ElapsedMilliseconds < 10000, "timed out");
            Host.Step();
            string text = Menu.Manager.Notification.Label.text;
            if (text != string.Empty && (Seen.Count == 0 || Seen[Seen.Count - 1] != text)) Seen.Add(text);
            if (!done()) Thread.Sleep(1);
        }
    }
}
