/*
 * Checks how level progress is written and clamped when loaded, that game data restores vehicles
 * by ID rather than by array position, and the behaviour of two small components. In
 * TextureMipMapBias, the bias is applied at start. In TrafficLight, the lamps follow the calls
 * made on it. The constructor starts TestHost, and each test builds its objects through it.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class LevelTests {
    public LevelTests() {
        TestHost.Start();
    }

    [Fact]
    public void LevelDataWritesOnlyIdUntilTouchedAndClampsOnLoad() {
        LevelProperties level = TestHost.Level(1);
        LevelProperties next = TestHost.Level(2);
        level.UnlockLevel = next;
        // A level that has never been touched writes only its id.
        Assert.Equal(new List<int> { 1 }, level.Data);

        level.Data = new List<object> { 1L, 12L, 11L, 1L };  // an old save marking the level complete
        // The list reads as id, active mission, max mission, day time, so 12 and 11 are clamped
        // down to 10, and loading a completed level is expected to leave the next level's
        // MaxMission at 0.
        Assert.Equal(10, level.ActiveMission);
        Assert.Equal(10, level.MaxMission);
        Assert.Equal(1, level.DayTime);
        Assert.Equal(0, next.MaxMission);

        // -3 clamps up to 0, and with no fourth entry DayTime keeps the 1 from the previous load.
        level.Data = new List<object> { 1L, -3L, 2L };
        Assert.Equal(0, level.ActiveMission);
        Assert.Equal(2, level.MaxMission);
        Assert.Equal(1, level.DayTime);

        // A list holding only the id leaves MaxMission unchanged at 2.
        level.Data = new List<object> { 1L };
        Assert.Equal(2, level.MaxMission);
    }

    [Fact]
    public void GameDataRestoresVehiclesById() {
        GameDataProperties saved = TestHost.GameData();
        saved.GetVehicle(1).XP = 10;
        saved.GetVehicle(9).XP = 90;
        object data = saved.Data;

        GameDataProperties loaded = TestHost.GameData();
        // Swapping the array order makes the restore match saved entries to vehicles by id; the
        // MiniJSON round trip gives the values back in the form they take after parsing.
        loaded.Vehicles = new VehicleProperties[] { loaded.Vehicles[1], loaded.Vehicles[0] };
        loaded.Data = MiniJSONSS.Json.Deserialize(MiniJSONSS.Json.Serialize(data));
        Assert.Equal(10, loaded.GetVehicle(1).XP);
        Assert.Equal(90, loaded.GetVehicle(9).XP);
    }

    [Fact]
    public void MipMapBiasIsSetOnEveryTextureAtStart() {
        TextureMipMapBias bias = new GameObject("Bias").AddComponent<TextureMipMapBias>();
        bias.Textures = new Texture[] { new Texture(), new Texture() };
        bias.Bias = -0.5f;
        // A single Host.Step runs the component's start, which sets the bias on both textures.
        Host.Step();
        Assert.All(bias.Textures, t => Assert.Equal(-0.5f, t.mipMapBias));
    }

    [Fact]
    public void TrafficLightLightsExactlyTheLampsAsked() {
        TrafficLight light = new GameObject("Light").AddComponent<TrafficLight>();
        light.RedLight = new GameObject("Red");
        light.YellowLight = new GameObject("Yellow");
        light.GreenLight = new GameObject("Green");

        // SetYellow lights only the yellow lamp; SetLights takes red, yellow and green in that
        // order.
        light.SetYellow();
        Assert.Equal(new[] { false, true, false }, Lamps(light));
        light.SetLights(true, false, true);
        Assert.Equal(new[] { true, false, true }, Lamps(light));
        light.TurnOffLights();
        Assert.Equal(new[] { false, false, false }, Lamps(light));
    }

    static bool[] Lamps(TrafficLight light) {
        return new[] { light.RedLight.activeSelf, light.YellowLight.activeSelf, light.GreenLight.activeSelf };
    }
}
