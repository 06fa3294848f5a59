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
        loader.ProgressLabel = new GameObject("Progress").AddComponent<UILabel>();
        loader.Hint = new GameObject("Hint").AddComponent<UILabel>();
        loader.Picture = new GameObject("Picture").AddComponent<UISprite>();
        loader.LoadingLight = new GameObject("LoadingLight").AddComponent<Light>();
        loader.Sprites = new string[] { "loading_bus", "loading_taxi" };
        loader.HintTexts = new string[] {
            "提示：到站后先停稳再开门。",
            "提示：完成任务可以获得经验值。",
            "提示：在设置中可以更换操控方式。"
        };
        return loader;
    }

    /// <summary>The game server is the one at GAME_SERVER_URL (default: the stand-in's port on this machine).</summary>
    public static MainMenuManager Menu() {
        GameObject gm = new GameObject("_GameManager_");
        MainMenuManager menu = gm.AddComponent<MainMenuManager>();
        menu.Data = GameData;
        menu.API = gm.AddComponent<APIManager>();
        menu.API.ServerURL = Environment.GetEnvironmentVariable("GAME_SERVER_URL") ?? "http://127.0.0.1:8085";
        menu.API.SerialOffset = Environment.GetEnvironmentVariable("GAME_SERVER_OFFSET") ?? "dev-offset";
        menu.Manager = gm.AddComponent<MenuSheetManager>();
        menu.Manager.Notification = new GameObject("Notification").AddComponent<SSNotification>();
        menu.Manager.Notification.Label = menu.Manager.Notification.gameObject.AddComponent<UILabel>();

        ChangeNameSheet profile = new GameObject("ProfileSheet").AddComponent<ChangeNameSheet>();
        profile.ProfileName = new GameObject("ProfileName").AddComponent<UIInput>();
        profile.Password = new GameObject("Password").AddComponent<UIInput>();
        profile.SaveBtn = new GameObject("SaveButton").AddComponent<UIButton>();
        profile.SaveBtn.onClick.Add(new EventDelegate(profile.OnSaveButton));

        SelectSaveSheet select = new GameObject("SelectSaveSheet").AddComponent<SelectSaveSheet>();
        select.PrevSheet = profile;
        select.NextSheet = profile;
        profile.SelectSave = select;

        menu.Sheets = new MenuSheet[] { profile, select };
        MainMenu = menu;
        return menu;
    }

    /// <summary>Vehicles 1 (old taxi) and 9, each with levels 0, 1 and 2 (the training track) of 11 missions.</summary>
    static GameDataProperties CreateGameData() {
        GameObject root = new GameObject("GameData");
        GameDataProperties data = root.AddComponent<GameDataProperties>();
        data.Vehicles = new VehicleProperties[] { Vehicle(root, 1), Vehicle(root, 9) };
        Host.MakeAsset(root);
        return data;
    }

    static VehicleProperties Vehicle(GameObject root, int id) {
        VehicleProperties v = new VehicleProperties { ID = id };
        v.Upgrades = new UpgradeProperties[] { new UpgradeProperties(), new UpgradeProperties() };
        v.Levels = new LevelProperties[3];
        for (int i = 2; i >= 0; i--) {
            GameObject go = new GameObject("Vehicle" + id + "Level" + i);
            go.transform.parent = root.transform;
            v.Levels[i] = go.AddComponent<LevelProperties>();
            v.Levels[i].LevelData = new LevelData { LevelID = i, Name = "Level " + i, Missions = new MissionData[11] };
            if (i < 2) v.Levels[i].UnlockLevel = v.Levels[i + 1];
        }
        return v;
    }
}
