/*
 * Checks the missions sheet for vehicle 0. It shows a carousel of five level pages, each holding
 * mission buttons with lock state, labels and sprites that come from the vehicle's level progress.
 * The constructor shows the sheet and settles the scene. Levels and Mission walk from the
 * carousel's UIGrid children to each page's WidgetHelper objects, and Reopen rebuilds the pages
 * after progress is changed directly. The tests cover locks, choosing a mission, the day/night and
 * weather buttons, where the Next button leads (input selection, gearbox choice, or straight to
 * the level loader), and that a chosen gearbox is saved.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class MissionsTests {
    readonly MenuScene _scene;
    readonly MissionsSheet _sheet;
    readonly LocalPlayer _local;
    readonly VehicleProperties _bus;

    public MissionsTests() {
        TestHost.Start();
        _scene = new MenuScene();
        _sheet = _scene.Sheet<MissionsSheet>();
        _local = LocalPlayer.Instance();
        _bus = Scenes.GameData.GetVehicle(0);
        _scene.Show(_sheet);
        _scene.Settle();
    }

    List<Transform> Levels() {
        return _sheet.CoC.GetComponent<UIGrid>().GetChildList();
    }

    MissionHelper Mission(int level, int mission) {
        // Mission indexes a page's WidgetHelper Objects, so mission 0 is the first button on that
        // level's page.
        return Levels()[level].GetComponent<WidgetHelper>().Objects[mission].GetComponent<MissionHelper>();
    }

    /// <summary>The sheet is shown again, filled in from the current progress.</summary>
    void Reopen() {
        _scene.Reopen(_sheet, _scene.Sheet<OptionsSheet>());
    }

    [Fact]
    public void CarouselShowsEachLevelsMissionsWithTheirLocks() {
        // With fresh progress, only the first mission of the first level is open; the rest show a
        // lock and a disabled button.
        Assert.Equal(5, Levels().Count);
        Assert.True(_sheet.BackGroundVehicles[0].activeSelf);
        Assert.False(_sheet.BackGroundVehicles[1].activeSelf);
        Assert.Equal("1", Mission(0, 0).NumberLabel.text);
        Assert.Equal("Button_128", Mission(0, 0).Background.spriteName);
        Assert.True(Mission(0, 1).Locked.activeSelf);
        Assert.False(Mission(0, 1).GetComponent<UIButton>().isEnabled);
        Assert.Equal("LockedButton", Mission(0, 1).Background.spriteName);
        Assert.Equal("Level 1", _sheet.LevelName.text);
        Assert.True(_sheet.NextButton.isEnabled);

        // MaxMission 10 opens the page through index 10, where index 9 is labelled Free! and index
        // 10 Build!; level 2 stays locked.
        _bus.Levels[0].MaxMission = 10;
        Reopen();
        Assert.Equal("Free!", Mission(0, 9).NumberLabel.text);
        Assert.Equal("Build!", Mission(0, 10).NumberLabel.text);
        Assert.False(Mission(1, 0).GetComponent<UIButton>().isEnabled);

        // Centring on a locked level is expected to disable both Next and the day/night button.
        _sheet.CoC.CenterOn(Levels()[1]);
        Assert.Equal("Level 2", _sheet.LevelName.text);
        Assert.False(_sheet.NextButton.isEnabled);
        Assert.False(_sheet.DayNightBtn.isEnabled);
    }

    [Fact]
    public void ChoosingMissionMakesItActiveAndSaysWhatItIs() {
        _bus.Levels[0].MaxMission = 10;
        _bus.Levels[1].MaxMission = 0;
        Reopen();
        // Success is set first so the test can show that choosing the mission clears it.
        Mission(0, 2).Mission.Success = true;
        Host.Tap(Mission(0, 2));
        Assert.Equal(2, _bus.Levels[0].ActiveMission);
        Assert.Same(Mission(0, 2).Mission, _local.ActiveMission);
        Assert.False(_local.ActiveMission.Success);
        // Choosing a mission turns off the other missions' toggles.
        Assert.False(Mission(0, 0).GetComponent<UIToggle>().value);

        // Each tap adds its mission's description to Seen, and tapping a mission on level 2 also
        // changes the active level and recentres the carousel on it.
        Host.Tap(Mission(0, 10));
        Host.Tap(Mission(0, 9));
        Host.Tap(Mission(1, 0));
        Assert.Equal(1, _bus.ActiveLevel);
        Assert.Equal(_sheet.CoC.centeredObject, Levels()[1].gameObject);
        _scene.StepUntil(() => true);
        Assert.Equal(new List<string> { "3 bus stops!", "Build your own custom route!", " Free-driving!", "1 bus stop!" }, _scene.Seen);
    }

    [Fact]
    public void DayNightCyclesAndWeatherToggles() {
        // DayTime cycles through three states: the first tap sets 1 with the Time_Day sprite, and
        // two more taps reach the Time_Auto sprite.
        Host.Tap(_sheet.DayNightBtn);
        Assert.Equal(1, _bus.Levels[0].DayTime);
        Assert.Equal("Time_Day", _sheet.DayNightSprite.spriteName);
        Host.Tap(_sheet.DayNightBtn);
        Host.Tap(_sheet.DayNightBtn);
        Assert.Equal("Time_Auto", _sheet.DayNightSprite.spriteName);

        // The weather button toggles LocalPlayer.Weather and swaps the sprite; each button tap
        // also posts a message to Seen.
        Host.Tap(_sheet.WeatherBtn);
        Assert.False(_local.Weather);
        Assert.Equal("Clouds_Button", _sheet.WeatherSprite.spriteName);
        _scene.StepUntil(() => true);
        Assert.Equal(new List<string> { "一直白天", "一直夜晚", "自动昼/夜", "不允许下雨" }, _scene.Seen);

        // Levels 4 and 2 are opened with MaxMission 0; on level 4 the weather button is disabled
        // with the rain sprite, and on level 2 it is hidden.
        _bus.Levels[4].MaxMission = 0;
        _bus.Levels[2].MaxMission = 0;
        _sheet.CoC.CenterOn(Levels()[4]);
        Assert.False(_sheet.WeatherBtn.isEnabled);
        Assert.Equal("Rain_Button", _sheet.WeatherSprite.spriteName);
        _sheet.CoC.CenterOn(Levels()[2]);
        Assert.False(_sheet.WeatherBtn.gameObject.activeSelf);
    }

    [Fact]
    public void NextStartsOnlyReachedMissionsAndGoesThroughFirstPlaySheets() {
        // Neither a mission past the reached one nor a locked level may start the game, so
        // NextLevelName must not be set.
        _bus.Levels[0].ActiveMission = 2;
        _sheet.OnNextButton();
        _bus.Levels[0].ActiveMission = 0;
        _bus.Levels[0].Locked = true;
        _sheet.OnNextButton();
        Assert.NotEqual("IW_World", PTSGlobals.NextLevelName);

        _bus.Levels[0].Locked = false;
        // On this path Next opens SelectInputSheet, with NextLevelName already set.
        _sheet.OnNextButton();
        Host.Run(0.6f);
        Assert.Equal("IW_World", PTSGlobals.NextLevelName);
        Assert.True(_scene.Sheet<SelectInputSheet>().gameObject.activeSelf);

        _scene.Show(_sheet);
        // A player with some XP and no gearbox is sent to GearboxSheet, whose PrevSheet points
        // back to the missions sheet.
        _local.XP = 10;
        _local.Gearbox = GearboxType.eNone;
        _sheet.OnNextButton();
        Host.Run(0.6f);
        Assert.True(_scene.Sheet<GearboxSheet>().gameObject.activeSelf);
        Assert.Same(_sheet, _scene.Sheet<GearboxSheet>().PrevSheet);

        _scene.Show(_sheet);
        // With a gearbox set, level 2 goes straight to the LevelLoader scene with TrainingTrack.
        _local.Gearbox = (GearboxType)0;
        _bus.Levels[2].MaxMission = 0;
        _sheet.CoC.CenterOn(Levels()[2]);
        _sheet.OnNextButton();
        Host.Step();
        Assert.Equal("TrainingTrack", PTSGlobals.NextLevelName);
        Assert.Equal("LevelLoader", Host.Scene);
    }

    [Fact]
    public void PlayerWithNoGearboxChoosesOneOnTheWayIntoTheLevel() {
        _local.XP = 10;
        _local.Gearbox = GearboxType.eNone;
        Host.Tap(Mission(0, 0));
        _sheet.OnNextButton();
        Host.Run(0.6f);
        GearboxSheet gearbox = _scene.Sheet<GearboxSheet>();
        // Choosing a gearbox shows a notification, the choice reaches the level's BusGameManager,
        // and a new run loads it back from the save.
        Host.Tap(gearbox.Gearbox[1]);
        Assert.Equal("手动挡", _scene.Menu.Manager.Notification.Label.text);

        gearbox.OnNextButton();
        Host.Run(1f);
        Assert.Equal("IW_World", Host.Scene);
        Assert.Equal((GearboxType)1, Object.FindObjectsOfType<BusGameManager>()[0].Local.Gearbox);
        TestHost.NewRun(Application.persistentDataPath);
        LocalPlayer.Instance().Load(TestHost.GameData());
        Assert.Equal((GearboxType)1, LocalPlayer.Instance().Gearbox);
    }
}
