// The scenes' content, the host's part: the objects each scene's scripts need, with their fields
// set as the scene would set them, and the game's content (vehicles, levels) as a shared asset.
using System;
using UnityEngine;

public static class Scenes {
    public static GameDataProperties GameData;
    public static MainMenuManager MainMenu;

    public static void Register() {
        GameData = CreateGameData();
        Host.RegisterScene("Intro", Intro);
        Host.RegisterScene("LevelLoader", () => LevelLoader());
        Host.RegisterScene("Menu", () => Menu());
    }

    /// <summary>The logo fades in; its end is the intro's end. The title waits, stopped.</summary>
    public static void Intro() {
        IntroManager intro = new GameObject("_IntroManager_").AddComponent<IntroManager>();

        TweenAlpha title = new GameObject("Title").AddComponent<TweenAlpha>();
        title.enabled = false;
        title.onFinished.Add(new EventDelegate(intro.OnTitleFinished));
        intro.TitleTween = title;

        TweenAlpha logo = new GameObject("Logo").AddComponent<TweenAlpha>();
        logo.duration = 2f;
        logo.onFinished.Add(new EventDelegate(intro.OnIntroFinished));
    }

    public static LevelLoader LevelLoader() {
        LevelLoader loader = new GameObject("_LevelLoader_").AddComponent<LevelLoader>();
        loader.ProgressLabel = Add<UILabel>(loader, "Progress");
        loader.Hint = Add<UILabel>(loader, "Hint");
        loader.Picture = Add<UISprite>(loader, "Picture");
        loader.LoadingLight = Add<Light>(loader, "LoadingLight");
        loader.Sprites = new string[] { "loading_bus", "loading_taxi" };
        loader.HintTexts = new string[] {
            "提示：到站后先停稳再开门。",
            "提示：完成任务可以获得经验值。",
            "提示：在设置中可以更换操控方式。"
        };
        return loader;
    }

    /// <summary>
    /// The menu; its first sheet is the missions carousel. The game server is the one at
    /// GAME_SERVER_URL (default: the stand-in's port on this machine).
    /// </summary>
    public static MainMenuManager Menu() {
        GameObject gm = new GameObject("_GameManager_");
        gm.AddComponent<AudioSource>();
        MainMenuManager menu = gm.AddComponent<MainMenuManager>();
        menu.Data = GameData;
        menu.API = gm.AddComponent<APIManager>();
        menu.API.ServerURL = Environment.GetEnvironmentVariable("GAME_SERVER_URL") ?? "http://127.0.0.1:8085";
        menu.API.SerialOffset = Environment.GetEnvironmentVariable("GAME_SERVER_OFFSET") ?? "dev-offset";
        menu.Manager = gm.AddComponent<MenuSheetManager>();
        menu.Manager.Notification = new GameObject("Notification").AddComponent<SSNotification>();
        menu.Manager.Notification.Label = menu.Manager.Notification.gameObject.AddComponent<UILabel>();

        MissionsSheet missions = new GameObject("MissionsSheet").AddComponent<MissionsSheet>();
        OptionsSheet options = new GameObject("OptionsSheet").AddComponent<OptionsSheet>();
        AdvOptionsSheet advOptions = new GameObject("AdvOptionsSheet").AddComponent<AdvOptionsSheet>();
        SelectInputSheet input = new GameObject("SelectInputSheet").AddComponent<SelectInputSheet>();
        GearboxSheet gearbox = new GameObject("GearboxSheet").AddComponent<GearboxSheet>();
        RateSheet rate = new GameObject("RateSheet").AddComponent<RateSheet>();
        ChangeNameSheet profile = new GameObject("ProfileSheet").AddComponent<ChangeNameSheet>();
        SelectSaveSheet select = new GameObject("SelectSaveSheet").AddComponent<SelectSaveSheet>();

        FillMissions(missions, input, gearbox);

        input.PlayerInput = Toggles(input, "Input", 1, input.OnPlayerInputChanged, "重力感应", "方向盘", "按键");
        input.Gearbox = gearbox;

        options.PrevSheet = missions;
        options.NextSheet = advOptions;
        options.Music = Slider(options, "Music", options.OnMusicVolumeChanged);
        options.SoundFx = Slider(options, "SoundFx", options.OnSoundFXVolumeChanged);
        options.PlayerInput = Toggles(options, "Input", 2, options.OnPlayerInputChanged, "重力感应", "方向盘", "按键");
        options.Quality = Toggles(options, "Quality", 3, options.OnGameQualityChanged, "低画质", "高画质");
        options.Gearbox = Toggles(options, "Gearbox", 4, options.OnGearboxChanged, "自动挡", "手动挡");
        options.Force512 = Toggles(options, "Force512", 0, options.OnForce512, "512MB")[0];
        options.Traffic = Toggles(options, "Traffic", 0, options.OnTrafficChanged, "交通")[0];
        options.Development = Child(options.gameObject, "Development");

        advOptions.PrevSheet = options;
        advOptions.SteeringSensitivity = Slider(advOptions, "Sensitivity", advOptions.OnSensitivityChanged);
        advOptions.SensitivityLbl = Add<UILabel>(advOptions, "SensitivityLabel");
        advOptions.Difficulty = Slider(advOptions, "Difficulty", advOptions.OnDifficultyChanged);
        advOptions.DifficultyLbl = Add<UILabel>(advOptions, "DifficultyLabel");

        rate.PrevSheet = missions;
        rate.NextSheet = missions;

        profile.PrevSheet = missions;
        profile.ProfileName = Input(profile, "ProfileName");
        profile.Password = Input(profile, "Password");
        profile.SaveBtn = Add<UIButton>(profile, "SaveButton");
        profile.SaveBtn.onClick.Add(new EventDelegate(profile.OnSaveButton));
        select.PrevSheet = profile;
        select.NextSheet = profile;
        profile.SelectSave = select;

        menu.Sheets = new MenuSheet[] { missions, options, advOptions, input, gearbox, rate, profile, select };
        MainMenu = menu;
        return menu;
    }

    /// <summary>Levels in a carousel (a grid centred on its items, in a clipped panel), their name, day/night and weather buttons.</summary>
    static void FillMissions(MissionsSheet missions, SelectInputSheet input, GearboxSheet gearbox) {
        missions.InputSheet = input;
        missions.Gearbox = gearbox;
        GameObject panel = Child(missions.gameObject, "LevelPanel");
        panel.AddComponent<UIPanel>();
        GameObject grid = Child(panel, "LevelGrid");
        grid.AddComponent<UIGrid>().cellWidth = 400f;
        missions.CoC = grid.AddComponent<UICenterOnChild>();
        missions.NextButton = Add<UIButton>(missions, "Next");
        missions.NextButton.onClick.Add(new EventDelegate(missions.OnNextButton));
        missions.LevelName = Add<UILabel>(missions, "LevelName");
        missions.DayNightBtn = Add<UIButton>(missions, "DayNight");
        missions.DayNightBtn.onClick.Add(new EventDelegate(missions.OnDayNightButton));
        missions.DayNightSprite = missions.DayNightBtn.gameObject.AddComponent<UISprite>();
        missions.WeatherBtn = Add<UIButton>(missions, "Weather");
        missions.WeatherBtn.onClick.Add(new EventDelegate(missions.OnWeatherButton));
        missions.WeatherSprite = missions.WeatherBtn.gameObject.AddComponent<UISprite>();
        missions.BackGroundVehicles = new GameObject[] { Child(missions.gameObject, "BusBack"), Child(missions.gameObject, "TaxiBack"), Child(missions.gameObject, "OtherBack") };

        // One level item: eleven mission buttons, each a toggle of one group.
        GameObject item = new GameObject("LevelItem");
        WidgetHelper widgets = item.AddComponent<WidgetHelper>();
        widgets.Objects = new GameObject[11];
        for (int i = 0; i < 11; i++) {
            GameObject button = Child(item, "Mission" + i);
            button.AddComponent<UIButton>();
            button.AddComponent<UIToggle>().group = 10;
            MissionHelper mission = button.AddComponent<MissionHelper>();
            mission.Locked = Child(button, "Locked");
            mission.NumberLabel = Child(button, "Number").AddComponent<UILabel>();
            mission.Background = Child(button, "Background").AddComponent<UISprite>();
            widgets.Objects[i] = button;
        }
        Host.MakeAsset(item);
        missions.LevelItemPrefab = item;
    }

    static GameObject Child(GameObject parent, string name) {
        GameObject go = new GameObject(name);
        go.transform.parent = parent.transform;
        return go;
    }

    static T Add<T>(Component parent, string name) where T : Component {
        return Child(parent.gameObject, name).AddComponent<T>();
    }

    /// <summary>An input field that enlarges while edited, over a hidden backing sprite.</summary>
    static PTSInput Input(Component parent, string name) {
        PTSInput input = Add<PTSInput>(parent, name);
        UIWidget widget = input.gameObject.AddComponent<UIWidget>();
        widget.topAnchor.absolute = 40;
        widget.bottomAnchor.absolute = 0;
        Child(input.gameObject, "Back").AddComponent<UISprite>().gameObject.SetActive(false);
        return input;
    }

    static UISlider Slider(Component parent, string name, EventDelegate.Callback onChange) {
        UISlider slider = Add<UISlider>(parent, name);
        slider.onChange.Add(new EventDelegate(onChange));
        return slider;
    }

    /// <summary>Toggles of one group (0: none), each tagged with its index and its name.</summary>
    static UIToggle[] Toggles(Component parent, string name, int group, EventDelegate.Callback onChange, params string[] names) {
        UIToggle[] toggles = new UIToggle[names.Length];
        for (int i = 0; i < names.Length; i++) {
            toggles[i] = Add<UIToggle>(parent, name + i);
            toggles[i].group = group;
            toggles[i].onChange.Add(new EventDelegate(onChange));
            Tag tag = toggles[i].gameObject.AddComponent<Tag>();
            tag.IntValue = i;
            tag.StringValue = names[i];
        }
        return toggles;
    }

    /// <summary>
    /// Vehicles 0 (bus, the first) and 1 (old taxi), each with levels 0 to 4 (level 2: the
    /// training track) of 11 missions: 1 to 9 bus stops or taxi customers (races on the track),
    /// then free drive and a custom route.
    /// </summary>
    static GameDataProperties CreateGameData() {
        GameObject root = new GameObject("GameData");
        GameDataProperties data = root.AddComponent<GameDataProperties>();
        data.Vehicles = new VehicleProperties[] { Vehicle(root, 0, GameMode.eBus, 0), Vehicle(root, 1, GameMode.eTaxi, 500) };
        Host.MakeAsset(root);
        return data;
    }

    static VehicleProperties Vehicle(GameObject root, int id, GameMode mode, int unlockCost) {
        VehicleProperties v = new VehicleProperties { ID = id, UnlockCost = unlockCost };
        v.Upgrades = new UpgradeProperties[] { new UpgradeProperties(), new UpgradeProperties() };
        v.Levels = new LevelProperties[5];
        for (int i = 4; i >= 0; i--) {
            v.Levels[i] = Child(root, "Vehicle" + id + "Level" + i).AddComponent<LevelProperties>();
            v.Levels[i].LevelData = new LevelData { LevelID = i, Name = "Level " + (i + 1), Missions = new MissionData[11] };
            for (int m = 0; m < 11; m++) {
                MissionData mission = new MissionData { Mode = m == 9 ? GameMode.eFreedrive : i == 2 ? GameMode.eRace : mode, MaxStops = m + 1, Custom = m == 10 };
                v.Levels[i].LevelData.Missions[m] = mission;
            }
            if (i < 4) v.Levels[i].UnlockLevel = v.Levels[i + 1];
        }
        return v;
    }
}
