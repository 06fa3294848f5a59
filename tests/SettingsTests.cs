/*
 * Tests of the menu's settings sheets: options, advanced options, input choice, rating and name
 * entry. Each test starts a fresh run on its own temporary data folder, builds the menu scene, and
 * changes values through the shared local player or the sheet controls. LoadedInNewRun then
 * restarts the program on that folder and loads a new player, so its fields show what reached
 * storage rather than what is in memory. Some tests snapshot the stored "save" string and compare
 * it after leaving a sheet, to prove that nothing was written when nothing changed.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class SettingsTests {
    readonly string _dir;
    readonly MenuScene _scene;
    readonly LocalPlayer _local;

    /// <summary>
    /// The order matters: TestHost.Start resets the host and the statics before the menu scene is
    /// built and before the player instance is taken, so _local is the instance this run's sheets
    /// use.
    /// </summary>
    public SettingsTests() {
        _dir = TestHost.Start();
        _scene = new MenuScene();
        _local = LocalPlayer.Instance();
    }

    /// <summary>
    /// NewRun resets the statics, so Instance returns a new player; Load must succeed against the
    /// test game data, or the test fails here rather than on a later field check.
    /// </summary>
    LocalPlayer LoadedInNewRun() {
        TestHost.NewRun(_dir);
        LocalPlayer local = LocalPlayer.Instance();
        Assert.True(local.Load(TestHost.GameData()));
        return local;
    }

    [Fact]
    public void OptionsShowStoredValuesAndSaveOnlyChanges() {
        OptionsSheet options = _scene.Sheet<OptionsSheet>();
        _local.MusicVolume = 0.3f;
        _local.SoundFxVolume = 0.6f;
        _local.InputMode = (InputMode)2;
        _local.GameQuality = (PTSQuality)1;
        _local.Traffic = false;
        _local.Save(Scenes.GameData);
        string saved = PlayerPrefs.GetString("save");

        _scene.Show(options);
        Assert.Equal(0.3f, options.Music.value);
        Assert.Equal(0.6f, options.SoundFx.value);
        Assert.Equal(new[] { false, false, true }, System.Array.ConvertAll(options.PlayerInput, t => t.value));
        Assert.True(options.Quality[1].value);
        Assert.True(options.Gearbox[0].value);
        Assert.True(options.Traffic.value);
        Assert.False(options.Force512.value);
        Assert.False(options.Development.activeSelf);
        _scene.Show(_scene.Menu.Sheets[0]);
        Assert.Equal(saved, PlayerPrefs.GetString("save"));

        _scene.Show(options);
        // The test expects a volume this low to be applied to the menu's audio source and also to
        // disable that source.
        options.Music.value = 0.005f;
        AudioSource music = _scene.Menu.GetComponent<AudioSource>();
        Assert.Equal(0.005f, music.volume);
        Assert.False(music.enabled);
        options.Quality[0].value = true;
        _scene.Show(_scene.Menu.Sheets[0]);
        // Quality toggle 0 is expected to set engine level 0 and to come back as eLow after a
        // restart.
        Assert.Equal(0, QualitySettings.Level);
        LocalPlayer loaded = LoadedInNewRun();
        Assert.Equal(0.005f, loaded.MusicVolume);
        Assert.Equal(PTSQuality.eLow, loaded.GameQuality);
    }

    [Fact]
    public void DevelopmentButtonsUnlockAndResetButtonsWipeAndQuit() {
        OptionsSheet options = _scene.Sheet<OptionsSheet>();
        options.OnUnlockCars();
        // The effect of the unlock button is read only after a restart, through the saved XP.
        Assert.Equal(501, LoadedInNewRun().XP);

        options.OnUnlockLevels();
        TestHost.NewRun(_dir);
        // The game data object is kept here, rather than using LoadedInNewRun, because the
        // unlocked mission is read from it after Load fills it in.
        GameDataProperties gdp = TestHost.GameData();
        Assert.True(LocalPlayer.Instance().Load(gdp));
        Assert.Equal(10, gdp.GetVehicle(1).Levels[1].MaxMission);  // 11 clamps to the last mission

        AchievementManager.Instance.SetProgress("photo", true);
        // Resetting achievements is expected both to request a quit and to leave the serialized
        // progress empty; the cast gives Assert.Empty a typed collection.
        options.OnResetArchievements();
        Assert.True(Host.QuitRequested);
        Assert.Empty((IDictionary<string, int>)AchievementManager.Instance.Serialize());
        options.OnResetGame();
        // After a game reset and a restart, the "save" key is expected to be gone entirely.
        TestHost.NewRun(_dir);
        Assert.False(PlayerPrefs.HasKey("save"));
    }

    [Fact]
    public void SensitivityShowsHalvedAndSavesOnBackOnlyWhenMoved() {
        AdvOptionsSheet adv = _scene.Sheet<AdvOptionsSheet>();
        _local.SSensitivity = 1.5f;
        _local.Save(Scenes.GameData);
        string saved = PlayerPrefs.GetString("save");
        _scene.Show(adv);
        // The slider holds half the stored sensitivity: 1.5 shows as 0.75, while the label shows
        // the stored value as 150.00%.
        Assert.Equal(0.75f, adv.SteeringSensitivity.value);
        Assert.Equal("150.00%", adv.SensitivityLbl.text);
        adv.OnPrevButton();
        Assert.Equal(saved, PlayerPrefs.GetString("save"));

        _scene.Show(adv);
        // Moving the slider to 0.25 gives a label of 50.00% and, after Back, a stored 0.5, the
        // doubled slider value.
        adv.SteeringSensitivity.value = 0.25f;
        Assert.Equal("50.00%", adv.SensitivityLbl.text);
        adv.OnPrevButton();
        Assert.Equal(0.5f, LoadedInNewRun().SSensitivity);

        adv.OnPrivacyPolicyButton();
        Assert.Equal(PTSGlobals.PRIVACY_URL, Host.OpenedURL);
    }

    [Fact]
    public void InputChoiceIsStoredAndLeadsToGearboxOrLevel() {
        SelectInputSheet input = _scene.Sheet<SelectInputSheet>();
        _local.InputMode = (InputMode)1;
        _local.Gearbox = GearboxType.eNone;
        _scene.Show(input);
        Assert.True(input.PlayerInput[1].value);
        // Tapping a toggle is expected to store the mode at once, before Next, and to post a
        // notification.
        Host.Tap(input.PlayerInput[2]);
        Assert.Equal((InputMode)2, _local.InputMode);
        Assert.Equal("按键", _scene.Menu.Manager.Notification.Label.text);

        input.OnNextButton();
        // 0.6 s matches the fade time that Show uses, so the gearbox sheet is active by then.
        Host.Run(0.6f);
        Assert.True(_scene.Sheet<GearboxSheet>().gameObject.activeSelf);
        Assert.Equal((InputMode)2, LoadedInNewRun().InputMode);

        // With a gearbox type other than eNone, Next is expected to skip the gearbox sheet and
        // load LevelLoader within one step.
        _local.Gearbox = (GearboxType)0;
        input.OnNextButton();
        Host.Step();
        Assert.Equal("LevelLoader", Host.Scene);
    }

    [Fact]
    public void RatingGivesXPOnceAndOpensStore() {
        RateSheet rate = _scene.Sheet<RateSheet>();
        _scene.Show(rate);
        Assert.Equal("Receive +200 XP!", _scene.Menu.Manager.Notification.Label.text);
        rate.OnNextButton();
        Host.Run(0.6f);
        _scene.Show(rate);
        // A second Next still opens the store page, so two store calls are made, but XP is only
        // 200, granted once.
        rate.OnNextButton();
        Host.Run(0.6f);
        Assert.Equal(200, _local.XP);
        Assert.Equal(2, AndroidJavaObject.Calls.FindAll(c => c == "StaticInterop.showDetailStorePage").Count);
        Assert.True(LoadedInNewRun().Rated);
    }

    [Fact]
    public void DecliningRatingMarksRatedWithoutXP() {
        RateSheet rate = _scene.Sheet<RateSheet>();
        _scene.Show(rate);
        rate.OnPrevButton();
        Host.Run(0.6f);
        Assert.Equal(0, _local.XP);
        // Declining is expected to make no Android calls at all, yet still to store Rated.
        Assert.Empty(AndroidJavaObject.Calls);
        Assert.True(LoadedInNewRun().Rated);
    }

    [Fact]
    public void InputFieldGrowsWhileEdited() {
        ChangeNameSheet profile = _scene.Sheet<ChangeNameSheet>();
        _scene.Show(profile);
        PTSInput field = (PTSInput)profile.ProfileName;
        UIWidget widget = field.GetComponent<UIWidget>();
        GameObject back = field.transform.GetChild(0).gameObject;

        // While it is being edited, the field is scaled to 1.5, its anchors move to 272 and 227,
        // and its first child is shown; deselecting restores scale 1, anchors 40 and 0, and hides
        // the child.
        Host.Select(field, true);
        Assert.True(field.IsEdit());
        Assert.Equal(1.5f, field.transform.localScale.x);
        Assert.Equal(272, widget.topAnchor.absolute);
        Assert.Equal(227, widget.bottomAnchor.absolute);
        Assert.True(back.activeSelf);

        Host.Select(field, false);
        Assert.Equal(1f, field.transform.localScale.x);
        Assert.Equal(40, widget.topAnchor.absolute);
        Assert.Equal(0, widget.bottomAnchor.absolute);
        Assert.False(back.activeSelf);

        Host.Select(field, true);
        // Completing input is expected to end editing and restore the same layout as deselecting.
        field.OnInputCompleted();
        Assert.False(field.IsEdit());
        Assert.Equal(40, widget.topAnchor.absolute);
        Assert.False(back.activeSelf);
    }
}
