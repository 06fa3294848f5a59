/*
 * Checks the local save in LocalPlayer across runs. The save is written to a PlayerPrefs file in
 * _dir and read back after TestHost.NewRun. Tests check every persisted field, and that a save is
 * refused if a character is altered, if it comes from another device, or if its unique id differs.
 * They also cover a new game resetting and saving at once, the server form of the save and its
 * serial check, photo numbering, and reading an old Camera key as DriveCam. EditPrefs changes the
 * prefs file between runs to build the altered cases.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Json;
using MiniJSONSS;
using UnityEngine;
using Xunit;

public class SaveTests {
    readonly string _dir;

    public SaveTests() {
        _dir = TestHost.Start();
    }

    /// <summary>
    /// The prefs file is a flat JSON map from string keys to string values, so a key can be
    /// replaced and written back whole.
    /// </summary>
    void EditPrefs(string key, string value) {
        string path = Path.Combine(_dir, "PlayerPrefs.json");
        Dictionary<string, string> prefs = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path));
        prefs[key] = value;
        File.WriteAllText(path, JsonSerializer.Serialize(prefs));
    }

    [Fact]
    public void SaveComesBackInANewRun() {
        GameDataProperties gdp = TestHost.GameData();
        LocalPlayer local = LocalPlayer.Instance();
        local.VehicleID = 9;
        local.PhotoCount = 2;
        local.XP = 1234;
        local.Flags = 8;
        local.Rated = true;
        local.DriveCam = 1;
        local.Traffic = false;
        local.SSensitivity = 1.5f;
        local.Weather = false;
        local.LCDLong = "HELLO CITY";
        local.LCDShort = "42";
        local.MusicVolume = 0.7f;
        local.SoundFxVolume = 0.2f;
        local.InputMode = (InputMode)1;
        local.GameQuality = (PTSQuality)1;
        local.Gearbox = (GearboxType)1;
        local.SetAdXP("TJ", 50);
        local.ActiveProfile.Name = "Bob";
        AchievementManager.Instance.SetProgress("photo", true);
        VehicleProperties bus = gdp.GetVehicle(9);
        bus.XP = 500;
        bus.ActiveLevel = 1;
        bus.ActivePaint = 2;
        bus.Upgrades[1].Active = true;
        bus.Levels[1].ActiveMission = 3;
        bus.Levels[1].MaxMission = 5;
        bus.Levels[1].DayTime = 1;
        // Every field set above must come back after the new run; the load returning true means
        // the save was accepted.
        local.Save(gdp);

        TestHost.NewRun(_dir);
        gdp = TestHost.GameData();
        local = LocalPlayer.Instance();
        Assert.True(local.Load(gdp));

        Assert.Equal(PTSGlobals.VERSION, local.SaveGameVersion);
        Assert.Equal(9, local.VehicleID);
        Assert.Equal(2, local.PhotoCount);
        Assert.Equal(1234, local.XP);
        Assert.Equal(8, local.Flags);
        Assert.True(local.Rated);
        Assert.Equal(1, local.DriveCam);
        Assert.False(local.Traffic);
        Assert.Equal(1.5f, local.SSensitivity);
        Assert.False(local.Weather);
        Assert.Equal("HELLO CITY", local.LCDLong);
        Assert.Equal("42", local.LCDShort);
        Assert.Equal(0.7f, local.MusicVolume);
        Assert.Equal(0.2f, local.SoundFxVolume);
        Assert.Equal((InputMode)1, local.InputMode);
        Assert.Equal((PTSQuality)1, local.GameQuality);
        Assert.Equal((GearboxType)1, local.Gearbox);
        Assert.Equal(50, local.GetAdXP("TJ"));
        Assert.Equal("Bob", local.ActiveProfile.Name);
        bus = gdp.GetVehicle(9);
        Assert.Equal(500, bus.XP);
        Assert.Equal(1, bus.ActiveLevel);
        Assert.Equal(2, bus.ActivePaint);
        Assert.False(bus.Upgrades[0].Active);
        Assert.True(bus.Upgrades[1].Active);
        // Level data reads as id, active mission, max mission, day time, so level 1 gives 1, 3, 5,
        // 1, while the untouched level 2 writes only its id.
        Assert.Equal(new List<int> { 1, 3, 5, 1 }, bus.Levels[1].Data);
        Assert.Equal(new List<int> { 2 }, bus.Levels[2].Data);
        Assert.Equal(0, gdp.GetVehicle(1).XP);
        // The loaded achievement data holds the photo progress and values matching the bus XP of
        // 500 and the player XP of 1234.
        Dictionary<string, int> achievements = (Dictionary<string, int>)AchievementManager.Instance.Serialize();
        Assert.Equal(1, achievements["photo"]);
        Assert.Equal(500, achievements["gazoon_xp"]);
        Assert.Equal(1234, achievements["xp"]);
    }

    [Fact]
    public void AlteredOrForeignSaveIsRefused() {
        GameDataProperties gdp = TestHost.GameData();
        LocalPlayer.Instance().XP = 100;
        LocalPlayer.Instance().Save(gdp);
        string save = PlayerPrefs.GetString("save");

        TestHost.NewRun(_dir);
        // Swaps the character at index 8 between A and another letter, so exactly one character
        // changes; the load is refused and XP stays 7.
        EditPrefs("save", save.Substring(0, 8) + (save[8] == 'A' ? 'B' : 'A') + save.Substring(9));
        LocalPlayer local = LocalPlayer.Instance();
        local.XP = 7;
        Assert.False(local.Load(gdp));
        Assert.Equal(7, local.XP);

        TestHost.NewRun(_dir);
        EditPrefs("save", save);
        // The unaltered save is refused once the device differs.
        Host.SetDevice("another-device", 4096);
        Assert.False(LocalPlayer.Instance().Load(gdp));

        TestHost.NewRun(_dir);
        local = LocalPlayer.Instance();
        // A save written under unique id u1 is refused when the prefs now say u2, and XP stays 0.
        local.ActiveProfile.UniqueId = "u1";
        local.Save(gdp);
        TestHost.NewRun(_dir);
        EditPrefs("uniqueid", "u2");
        Assert.False(LocalPlayer.Instance().Load(gdp));
        Assert.Equal(0, LocalPlayer.Instance().XP);
    }

    [Fact]
    public void NewGameResetsProgressAndSavesAtOnce() {
        GameDataProperties gdp = TestHost.GameData();
        LocalPlayer local = LocalPlayer.Instance();
        local.ActiveProfile.ID = 5;
        local.ActiveProfile.UniqueId = "u1";
        local.XP = 900;
        VehicleProperties bus = gdp.GetVehicle(9);
        bus.XP = 300;
        bus.ActiveLevel = 2;
        bus.Upgrades[0].Active = true;
        bus.Levels[1].MaxMission = 4;
        bus.Levels[2].ActiveMission = 2;

        // InitializeProfile clears the profile id, unique id, player XP and vehicle progress,
        // leaving the first level open (0) and the others locked (-1).
        local.InitializeProfile(gdp);

        Assert.Equal(0, local.ActiveProfile.ID);
        Assert.Equal(string.Empty, local.ActiveProfile.UniqueId);
        Assert.Equal(0, local.XP);
        Assert.Equal(0, bus.XP);
        Assert.Equal(0, bus.ActiveLevel);
        Assert.False(bus.Upgrades[0].Active);
        Assert.Equal(new[] { 0, -1, -1 }, System.Array.ConvertAll(bus.Levels, l => l.MaxMission));
        Assert.Equal(0, bus.Levels[2].ActiveMission);

        // The reset has already been saved, so a new run loads it with the first level at
        // MaxMission 0.
        TestHost.NewRun(_dir);
        gdp = TestHost.GameData();
        Assert.True(LocalPlayer.Instance().Load(gdp));
        Assert.Equal(0, gdp.GetVehicle(9).Levels[0].MaxMission);
    }

    [Fact]
    public void ServerSaveLeavesProfileOutAndLoadsOnlyWithMatchingSerial() {
        GameDataProperties gdp = TestHost.GameData();
        LocalPlayer local = LocalPlayer.Instance();
        local.XP = 321;
        // The server form of the save holds the game data without the profile.
        string save = local.GetSaveForServer(gdp);
        Dictionary<string, object> parsed = (Dictionary<string, object>)Json.Deserialize(save);
        Assert.False(parsed.ContainsKey("Profile"));
        Assert.True(parsed.ContainsKey("GameData"));

        TestHost.NewRun(_dir);
        gdp = TestHost.GameData();
        local = LocalPlayer.Instance();
        // A serial made with key XX does not match, so nothing is loaded and no savekey is stored.
        Dictionary<string, object> reply = new Dictionary<string, object> {
            { "save", SSTools.GetBase64(Encoding.UTF8.GetBytes(save)) },
            { "ss", LocalPlayer.GetSaveSerial(save, "XX", "salt") },
            { "savekey", "key-1" }
        };
        Assert.False(local.LoadServerSave(reply, gdp, "salt"));
        Assert.Equal(0, local.XP);
        Assert.Null(local.ActiveProfile.SaveKey);

        // With the serial made with key SS the save loads, the reply's savekey is kept, and the
        // profile name stays at its default because the server save has no profile.
        reply["ss"] = LocalPlayer.GetSaveSerial(save, "SS", "salt");
        Assert.True(local.LoadServerSave(reply, gdp, "salt"));
        Assert.Equal(321, local.XP);
        Assert.Equal("key-1", local.ActiveProfile.SaveKey);
        Assert.Equal("Offline Driver", local.ActiveProfile.Name);
    }

    [Fact]
    public void PhotoTakesTheNextNumberAndSaves() {
        File.WriteAllBytes(Path.Combine(_dir, "PTS_0.jpg"), new byte[] { 0 });
        File.WriteAllBytes(Path.Combine(_dir, "PTS_1.jpg"), new byte[] { 0 });
        GameDataProperties gdp = TestHost.GameData();
        LocalPlayer local = LocalPlayer.Instance();

        // With PTS_0 and PTS_1 already present, the new photo becomes PTS_2, the count becomes 3,
        // and the count is saved at once.
        Assert.True(local.SavePhoto(new byte[] { 1, 2, 3 }, gdp));
        Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(_dir, "PTS_2.jpg")));
        Assert.Equal(3, local.PhotoCount);

        TestHost.NewRun(_dir);
        Assert.True(LocalPlayer.Instance().Load(TestHost.GameData()));
        Assert.Equal(3, LocalPlayer.Instance().PhotoCount);
    }

    [Fact]
    public void OldSavesCameraKeyGivesTheDriveCamera() {
        // Builds a server save in the old form by replacing DriveCam with a Camera key, and checks
        // that its value is read into DriveCam.
        Dictionary<string, object> old = (Dictionary<string, object>)Json.Deserialize(LocalPlayer.Instance().GetSaveForServer(TestHost.GameData()));
        old.Remove("DriveCam");
        old["Camera"] = 1;
        string save = Json.Serialize(old);
        Dictionary<string, object> reply = new Dictionary<string, object> {
            { "save", SSTools.GetBase64(Encoding.UTF8.GetBytes(save)) },
            { "ss", LocalPlayer.GetSaveSerial(save, "SS", "salt") }
        };
        Assert.True(LocalPlayer.Instance().LoadServerSave(reply, TestHost.GameData(), "salt"));
        Assert.Equal(1, LocalPlayer.Instance().DriveCam);
    }
}
