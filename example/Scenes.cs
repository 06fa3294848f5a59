// The scenes' content, the host's part: the objects each scene's scripts need, with their fields
// set as the scene would set them, and the game's content (vehicles, levels) as a shared asset.
using System;
using UnityEngine;

/// <summary>
/// Builds each scene's objects by hand and wires them together. Register creates the shared
/// GameData once, then maps scene names to builders. Menu, FillCars and CreateGameData build the
/// menu, vehicle previews and vehicle data, and the Levels class reads GameData and the Child and
/// Add helpers.
/// </summary>
public static class Scenes {
    /// <summary>
    /// GameData is built once in Register and reused by every scene, so the menu and the level
    /// managers share the same vehicle, paint and level objects. It is null until Register runs.
    /// </summary>
    public static GameDataProperties GameData;
    /// <summary>
    /// MainMenu stays null until the Menu scene has been built. After that it holds the last menu
    /// built, and Program reads its Sheets to find the sheet that is shown.
    /// </summary>
    public static MainMenuManager MainMenu;

    /// <summary>
    /// GameData must exist before any scene builder runs, because FillCars loops over
    /// GameData.Vehicles and the level managers copy it. The names given here are the keys passed
    /// to Host.LoadScene.
    /// </summary>
    public static void Register() {
        GameData = CreateGameData();
        // Intro returns nothing, so it is passed directly. The other builders return their root
        // component and are wrapped in lambdas, which drop that return value so they fit the same
        // registration.
        Host.RegisterScene("Intro", Intro);
        Host.RegisterScene("LevelLoader", () => LevelLoader());
        Host.RegisterScene("Menu", () => Menu());
        Host.RegisterScene("TrainingTrack", () => Levels.RouteLevel());
        Host.RegisterScene("IW_World", () => Levels.OpenWorld());
    }

    /// <summary>The logo fades in; its end is the intro's end. The title waits, stopped.</summary>
    public static void Intro() {
        // The manager is created first so that both tweens below can hook its callbacks.
        IntroManager intro = new GameObject("_IntroManager_").AddComponent<IntroManager>();

        TweenAlpha title = new GameObject("Title").AddComponent<TweenAlpha>();
        // The title tween is disabled, so it does not play on its own. Only OnTitleFinished is
        // attached to it here; the intro manager holds it through TitleTween.
        title.enabled = false;
        title.onFinished.Add(new EventDelegate(intro.OnTitleFinished));
        intro.TitleTween = title;

        TweenAlpha logo = new GameObject("Logo").AddComponent<TweenAlpha>();
        // The logo tween stays enabled and lasts 2 s, so OnIntroFinished fires after about two
        // seconds of stepped time.
        logo.duration = 2f;
        logo.onFinished.Add(new EventDelegate(intro.OnIntroFinished));
    }

    public static LevelLoader LevelLoader() {
        LevelLoader loader = new GameObject("_LevelLoader_").AddComponent<LevelLoader>();
        loader.ProgressLabel = Add<UILabel>(loader, "Progress");
        loader.Hint = Add<UILabel>(loader, "Hint");
        loader.Picture = Add<UISprite>(loader, "Picture");
        loader.LoadingLight = Add<Light>(loader, "LoadingLight");
        // There are two sprite names, one per entry in the current vehicle list.
        loader.Sprites = new string[] { "loading_bus", "loading_taxi" };
        // Three hint lines are supplied; the loader chooses among them.
        loader.HintTexts = new string[] {
            "提示：到站后先停稳再开门。",
            "提示：完成任务可以获得经验值。",
            "提示：在设置中可以更换操控方式。"
        };
        return loader;
    }

    /// <summary>
    /// The menu; its first sheet is the vehicle carousel, then the missions. The game server is the one at
    /// GAME_SERVER_URL (default: the stand-in's port on this machine).
    /// </summary>
    public static MainMenuManager Menu() {
        // This object uses the same name as the level manager object that Levels.Common creates.
        // It holds the menu audio source, the menu, the API client and the sheet manager.
        GameObject gm = new GameObject("_GameManager_");
        gm.AddComponent<AudioSource>();
        MainMenuManager menu = gm.AddComponent<MainMenuManager>();
        menu.Data = GameData;
        menu.API = gm.AddComponent<APIManager>();
        // The server address comes from GAME_SERVER_URL. The ?? fallback applies only when the
        // variable is unset, so an empty value is passed on unchanged.
        menu.API.ServerURL = Environment.GetEnvironmentVariable("GAME_SERVER_URL") ?? "http://127.0.0.1:8085";
        // SerialOffset is read the same way from GAME_SERVER_OFFSET, with a fixed fallback text.
        menu.API.SerialOffset = Environment.GetEnvironmentVariable("GAME_SERVER_OFFSET") ?? "dev-offset";
        menu.Manager = gm.AddComponent<MenuSheetManager>();
        // The sheet manager gets its own notification object with a label, separate from the one a
        // level manager creates.
        menu.Manager.Notification = new GameObject("Notification").AddComponent<SSNotification>();
        menu.Manager.Notification.Label = menu.Manager.Notification.gameObject.AddComponent<UILabel>();

        // Each sheet is a separate root object. The leaderboard sheet is a plain MenuSheet, and
        // the profile sheet is a ChangeNameSheet.
        CarSelectionSheet cars = new GameObject("CarSelectionSheet").AddComponent<CarSelectionSheet>();
        ShopSheet shop = new GameObject("ShopSheet").AddComponent<ShopSheet>();
        AdOfferSheet offer = new GameObject("AdOfferSheet").AddComponent<AdOfferSheet>();
        PhotosSheet photos = new GameObject("PhotosSheet").AddComponent<PhotosSheet>();
        MenuSheet boards = new GameObject("LeaderboardSheet").AddComponent<MenuSheet>();
        MissionsSheet missions = new GameObject("MissionsSheet").AddComponent<MissionsSheet>();
        OptionsSheet options = new GameObject("OptionsSheet").AddComponent<OptionsSheet>();
        AdvOptionsSheet advOptions = new GameObject("AdvOptionsSheet").AddComponent<AdvOptionsSheet>();
        SelectInputSheet input = new GameObject("SelectInputSheet").AddComponent<SelectInputSheet>();
        GearboxSheet gearbox = new GameObject("GearboxSheet").AddComponent<GearboxSheet>();
        RateSheet rate = new GameObject("RateSheet").AddComponent<RateSheet>();
        ChangeNameSheet profile = new GameObject("ProfileSheet").AddComponent<ChangeNameSheet>();
        SelectSaveSheet select = new GameObject("SelectSaveSheet").AddComponent<SelectSaveSheet>();

        // FillCars reads GameData.Vehicles, so it depends on Register having run first.
        FillCars(cars, shop, offer);
        // Next moves from the car carousel to the missions, and Prev moves back.
        cars.NextSheet = missions;
        missions.PrevSheet = cars;
        FillOffer(offer, menu);
        FillPhotos(photos);
        photos.PrevSheet = cars;
        boards.PrevSheet = cars;
        // FillLeaderboards builds the boards under the plain leaderboard sheet and returns their
        // manager for the menu to hold.
        menu.Leaderboards = FillLeaderboards(boards);
        FillMissions(missions, input, gearbox);

        // In NGUI, toggles sharing a non-zero group act as radio buttons. The input sheet uses
        // group 1 and the options copy uses group 2, so choosing in one set never clears the
        // other.
        input.PlayerInput = Toggles(input, "Input", 1, input.OnPlayerInputChanged, "重力感应", "方向盘", "按键");
        input.Gearbox = gearbox;
        // The gearbox sheet uses group 5 and the options gearbox uses group 4, which keeps the two
        // sets independent in the same way.
        gearbox.Gearbox = Toggles(gearbox, "Gearbox", 5, gearbox.OnGearboxChanged, "自动挡", "手动挡");

        options.PrevSheet = missions;
        options.NextSheet = advOptions;
        options.Music = Slider(options, "Music", options.OnMusicVolumeChanged);
        options.SoundFx = Slider(options, "SoundFx", options.OnSoundFXVolumeChanged);
        options.PlayerInput = Toggles(options, "Input", 2, options.OnPlayerInputChanged, "重力感应", "方向盘", "按键");
        options.Quality = Toggles(options, "Quality", 3, options.OnGameQualityChanged, "低画质", "高画质");
        options.Gearbox = Toggles(options, "Gearbox", 4, options.OnGearboxChanged, "自动挡", "手动挡");
        // Group 0 makes a standalone checkbox. With a single name, Toggles returns a one-element
        // array, and [0] takes the only toggle.
        options.Force512 = Toggles(options, "Force512", 0, options.OnForce512, "512MB")[0];
        options.Traffic = Toggles(options, "Traffic", 0, options.OnTrafficChanged, "交通")[0];
        options.Development = Child(options.gameObject, "Development");

        advOptions.PrevSheet = options;
        advOptions.SteeringSensitivity = Slider(advOptions, "Sensitivity", advOptions.OnSensitivityChanged);
        advOptions.SensitivityLbl = Add<UILabel>(advOptions, "SensitivityLabel");
        advOptions.Difficulty = Slider(advOptions, "Difficulty", advOptions.OnDifficultyChanged);
        advOptions.DifficultyLbl = Add<UILabel>(advOptions, "DifficultyLabel");

        // The rate sheet returns to the missions sheet both ways.
        rate.PrevSheet = missions;
        rate.NextSheet = missions;

        profile.PrevSheet = missions;
        // ProfileName and Password are built by Input, which gives each field a widget and a
        // hidden backing sprite.
        profile.ProfileName = Input(profile, "ProfileName");
        profile.Password = Input(profile, "Password");
        profile.SaveBtn = Add<UIButton>(profile, "SaveButton");
        profile.SaveBtn.onClick.Add(new EventDelegate(profile.OnSaveButton));
        // The save selector leads back to the profile both ways, and the profile holds it through
        // SelectSave.
        select.PrevSheet = profile;
        select.NextSheet = profile;
        profile.SelectSave = select;

        // The order matters: Program's ShownSheet returns the first active sheet in this array,
        // and cars comes first. There are thirteen sheets.
        menu.Sheets = new MenuSheet[] { cars, missions, options, advOptions, input, gearbox, rate, profile, select, shop, offer, photos, boards };
        // MainMenu is set only after every sheet is wired.
        MainMenu = menu;
        return menu;
    }

    /// <summary>
    /// Vehicles in a carousel (a grid centred on its items, in a clipped panel), each previewed by
    /// its own car painter, camera and light; paint swatches, upgrade toggles and the bus display
    /// editor; a viewport camera between two corners.
    /// </summary>
    static void FillCars(CarSelectionSheet cars, ShopSheet shop, AdOfferSheet offer) {
        // The shop and the offer sheet both lead back to the car carousel.
        cars.Shop = shop;
        shop.PrevSheet = cars;
        cars.Offer = offer;
        offer.PrevSheet = cars;
        // OfferBtn is stored as a GameObject, so its click handler is attached through
        // GetComponent.
        cars.OfferBtn = Add<UIButton>(cars, "OfferButton").gameObject;
        cars.OfferBtn.GetComponent<UIButton>().onClick.Add(new EventDelegate(cars.OnOfferButton));
        cars.NextButton = Add<UIButton>(cars, "Next");
        cars.NextButton.onClick.Add(new EventDelegate(cars.OnNextButton));
        cars.XPValue = Add<UILabel>(cars, "XP");
        cars._defaultPaint = new Texture2D(4, 4);
        // Four render textures and layers 8 to 11 are provided, four of each.
        cars.RenderTexs = new RenderTexture[] { new RenderTexture(), new RenderTexture(), new RenderTexture(), new RenderTexture() };
        cars.Layers = new int[] { 8, 9, 10, 11 };

        GameObject panel = Child(cars.gameObject, "CarPanel");
        // The panel is clipped to 600 x 400 while each grid cell is 400 wide, so the carousel
        // centres one car with parts of its neighbours around it.
        panel.AddComponent<UIPanel>().clipSize = new Vector3(600f, 400f, 0f);
        GameObject grid = Child(panel, "CarGrid");
        grid.AddComponent<UIGrid>().cellWidth = 400f;
        cars.CoC = grid.AddComponent<UICenterOnChild>();

        GameObject item = new GameObject("CarItem");
        item.AddComponent<UIWidget>();
        item.AddComponent<UIButton>();
        CarItem carItem = item.AddComponent<CarItem>();
        carItem.Tex = item.AddComponent<UITexture>();
        carItem.ShopButton = Child(item, "Shop").AddComponent<UIButton>();
        carItem.TweenShop = carItem.ShopButton.gameObject.AddComponent<TweenAlpha>();
        carItem.TweenShop.enabled = false;
        // The item is made an asset and stored as CarItemPrefab instead of being placed under the
        // grid.
        Host.MakeAsset(item);
        cars.CarItemPrefab = item;

        cars.MenuCarsRoot = Child(cars.gameObject, "MenuCars");
        // There is one preview per vehicle, named Car plus its ID. With the current data this
        // gives Car0 and Car1.
        foreach (VehicleProperties v in GameData.Vehicles) {
            CarPaintManager painter = Child(cars.MenuCarsRoot, "Car" + v.ID).AddComponent<CarPaintManager>();
            painter.LockedObject = Child(painter.gameObject, "Locked");
            painter.ItemLight = Add<Light>(painter, "Light");
            painter.ItemCamera = Add<Camera>(painter, "Camera");
            painter.CarPrefab = CarModel(v);
        }

        cars.PaintContainer = Add<UIWidget>(cars, "Paints");
        // There are three swatches, matching the three paints each vehicle gets in Vehicle. Toggle
        // group 20 lets only one be selected at a time.
        for (int i = 0; i < 3; i++) {
            PaintHelper paint = Child(cars.PaintContainer.gameObject, "Paint" + i).AddComponent<PaintHelper>();
            paint.gameObject.AddComponent<UIButton>();
            paint.gameObject.AddComponent<UIToggle>().group = 20;
            paint.GetComponent<UIToggle>().onChange.Add(new EventDelegate(paint.OnPaintSelected));
            paint.Background = paint.gameObject.AddComponent<UISprite>();
            paint.Face = Add<UISprite>(paint, "Padlock");
            // Clicking the padlock face calls OnLockClicked, separate from the swatch's own
            // selection change.
            paint.Face.gameObject.AddComponent<UIButton>().onClick.Add(new EventDelegate(paint.OnLockClicked));
        }
        cars.UpgradeContainer = Add<UIWidget>(cars, "Upgrades");
        // There are two upgrade slots, matching the Horn and Seatbelt upgrades in Vehicle.
        for (int i = 0; i < 2; i++) {
            GameObject upgrade = Child(cars.UpgradeContainer.gameObject, "Upgrade" + i);
            upgrade.AddComponent<UIButton>();
            upgrade.AddComponent<UIToggle>();
            upgrade.AddComponent<VehicleUpgradeHelper>();
        }

        cars.EditDisplayBtn = Add<UIButton>(cars, "EditDisplay");
        cars.EditDisplayBtn.onClick.Add(new EventDelegate(cars.OnEditVehicleDisplays));
        cars.LCDInput = Child(cars.gameObject, "DisplayEditor");
        // The display editor starts hidden. Its Long and Short inputs sit under it.
        cars.LCDInput.SetActive(false);
        cars.LongLCD = Add<UIInput>(cars.LCDInput.transform, "Long");
        cars.ShortLCD = Add<UIInput>(cars.LCDInput.transform, "Short");

        Camera main = Add<Camera>(cars, "MenuCamera");
        // This is the tag that Unity's Camera.main looks for.
        main.gameObject.tag = "MainCamera";
        UIViewport viewport = Add<Camera>(cars, "ViewportCamera").gameObject.AddComponent<UIViewport>();
        viewport.topLeft = Child(cars.gameObject, "ViewTopLeft").transform;
        viewport.bottomRight = Child(cars.gameObject, "ViewBottomRight").transform;
        // The corners give a viewport from x 100 to 700 and y 700 down to 200, which is 600 wide
        // and 500 tall.
        viewport.topLeft.position = new Vector3(100f, 700f, 0f);
        viewport.bottomRight.position = new Vector3(700f, 200f, 0f);
    }

    /// <summary>A vehicle's preview model: its body (a renderer of three material slots) and, on a bus, its displays.</summary>
    static GameObject CarModel(VehicleProperties v) {
        GameObject car = new GameObject("Model" + v.ID);
        GameObject body = Child(car, "Body");
        // There are three material slots. Every paint's PaintRendererData targets slot 0 of the
        // object named Body, which is this child.
        body.AddComponent<Renderer>().sharedMaterials = new Material[] { new Material(), new Material(), new Material() };
        body.AddComponent<MeshFilter>();
        // Only vehicles whose default mode is bus get displays. With the current data that is
        // vehicle 0.
        if (v.GetDefaultGameMode() == GameMode.eBus) {
            LCDHelper lcd = Child(car, "Displays").AddComponent<LCDHelper>();
            // The model has two long displays and one short display, while the bus prefab in
            // Levels has one long display.
            lcd.Long = new LCDText[] { Add<LCDText>(lcd, "Front"), Add<LCDText>(lcd, "Side") };
            lcd.Short = new LCDText[] { Add<LCDText>(lcd, "Number") };
        }
        Host.MakeAsset(car);
        return car;
    }

    /// <summary>The XP bar (a counting label over a slider), the video and offer wall buttons.</summary>
    static void FillOffer(AdOfferSheet offer, MainMenuManager menu) {
        offer.MainMenu = menu;
        offer.XP = Add<VehicleProgress>(offer, "XPBar");
        // The bar's label sits on the bar object itself, and its TweenScale is added disabled.
        offer.XP.ActiveValue = offer.XP.gameObject.AddComponent<UILabel>();
        offer.XP.gameObject.AddComponent<TweenScale>().enabled = false;
        offer.XP.Progress = Add<UISlider>(offer.XP, "Bar");
        offer.XPValue = Add<UILabel>(offer, "XPValue");
        offer.VideoBtn = Add<UIButton>(offer, "Video");
        offer.VideoBtn.onClick.Add(new EventDelegate(offer.OnVideo));
        offer.MoreBtn = Add<UIButton>(offer, "More");
        offer.MoreBtn.onClick.Add(new EventDelegate(offer.OnWall));
    }

    /// <summary>A carousel of three photo items (loading sign, image, "i / n" label, delete button), filled as it wraps.</summary>
    static void FillPhotos(PhotosSheet photos) {
        GameObject panel = Child(photos.gameObject, "PhotoPanel");
        panel.AddComponent<UIPanel>();
        GameObject grid = Child(panel, "PhotoGrid");
        // The cell width is 100, matching the 100 spacing given to the three items below.
        photos.Grid = grid.AddComponent<UIGrid>();
        photos.Grid.cellWidth = 100f;
        // There are only three photo items. SSWrapContent moves them as the grid scrolls, so they
        // stand in for any number of photos.
        photos.Wrap = grid.AddComponent<SSWrapContent>();
        photos.CoC = grid.AddComponent<UICenterOnChild>();
        for (int i = 0; i < 3; i++) {
            GameObject item = Child(grid, "Photo" + i);
            item.transform.localPosition = new Vector3(i * 100f, 0f, 0f);
            item.AddComponent<UITexture>();
            item.AddComponent<Tag>();
            WidgetHelper widgets = item.AddComponent<WidgetHelper>();
            // Objects[0] is the loading sign and Objects[1] is the content. The count label and
            // delete button live under the content.
            widgets.Objects = new GameObject[] { Child(item, "Loading"), Child(item, "Content") };
            widgets.Widgets = new UIWidget[] { Add<UILabel>(widgets.Objects[1].transform, "Count") };
            // All three delete buttons call the same OnDeletePhoto.
            Add<UIButton>(widgets.Objects[1].transform, "Delete").onClick.Add(new EventDelegate(photos.OnDeletePhoto));
        }
    }

    /// <summary>
    /// The distance and game time boards side by side in a carousel; each shows its rows in eight
    /// reused row objects (rank and name, value), with a loading sign and a Show Me button.
    /// </summary>
    static LeaderboardManager FillLeaderboards(MenuSheet sheet) {
        LeaderboardManager manager = Child(sheet.gameObject, "Leaderboards").AddComponent<LeaderboardManager>();
        GameObject panel = Child(manager.gameObject, "BoardPanel");
        panel.AddComponent<UIPanel>();
        manager.CoC = Child(panel, "BoardGrid").AddComponent<UICenterOnChild>();
        // The boards sit at x 0 and 1000 in the centring grid, one per index.
        manager.Leaderboards = new Leaderboard[] {
            Board<LeaderboardDistance>(manager.CoC, "distance", 0), Board<LeaderboardGameTime>(manager.CoC, "gametime", 1)
        };
        return manager;
    }

    static Leaderboard Board<T>(UICenterOnChild grid, string name, int i) where T : Leaderboard {
        Leaderboard board = Add<T>(grid, name);
        board.transform.localPosition = new Vector3(i * 1000f, 0f, 0f);
        // This gives relative paths such as /leaderboard/distance, built from the board's name.
        board.URL = "/leaderboard/" + name;
        board.Loading = Child(board.gameObject, "Loading");
        board.ShowMe = Add<UILabel>(board, "ShowMe");
        board.ShowMe.text = "Show Me";
        board.ShowMe.gameObject.AddComponent<UIButton>().onClick.Add(new EventDelegate(board.OnShowMeToggle));
        board.Wrap = Add<SSWrapTable>(board, "Rows");
        // Eight row objects, each with Name and Value labels, are reused by SSWrapTable for the
        // board's rows.
        for (int r = 0; r < 8; r++) {
            GameObject row = Child(board.Wrap.gameObject, "Row" + r);
            Add<UILabel>(row.transform, "Name");
            Add<UILabel>(row.transform, "Value");
        }
        return board;
    }

    /// <summary>Levels in a carousel (a grid centred on its items, in a clipped panel), their name, day/night and weather buttons.</summary>
    static void FillMissions(MissionsSheet missions, SelectInputSheet input, GearboxSheet gearbox) {
        missions.InputSheet = input;
        missions.Gearbox = gearbox;
        GameObject panel = Child(missions.gameObject, "LevelPanel");
        panel.AddComponent<UIPanel>();
        GameObject grid = Child(panel, "LevelGrid");
        // The cell width is 400, the same as the car carousel.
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
        // There are three background objects: bus, taxi and other.
        missions.BackGroundVehicles = new GameObject[] { Child(missions.gameObject, "BusBack"), Child(missions.gameObject, "TaxiBack"), Child(missions.gameObject, "OtherBack") };

        // One level item: eleven mission buttons, each a toggle of one group.
        GameObject item = new GameObject("LevelItem");
        WidgetHelper widgets = item.AddComponent<WidgetHelper>();
        // There are eleven slots, matching the eleven missions per level in Vehicle. Toggle group
        // 10 allows only one selected mission.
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
        // The level item is an asset that the missions sheet uses as LevelItemPrefab.
        Host.MakeAsset(item);
        missions.LevelItemPrefab = item;
    }

    internal static GameObject Child(GameObject parent, string name) {
        GameObject go = new GameObject(name);
        // Only the parent is set, so the child's position is left at its default and callers place
        // it afterwards.
        go.transform.parent = parent.transform;
        return go;
    }

    internal static T Add<T>(Component parent, string name) where T : Component {
        // The component is added to a new child object, so its gameObject is the child and not the
        // parent.
        return Child(parent.gameObject, name).AddComponent<T>();
    }

    /// <summary>An input field that enlarges while edited, over a hidden backing sprite.</summary>
    static PTSInput Input(Component parent, string name) {
        PTSInput input = Add<PTSInput>(parent, name);
        UIWidget widget = input.gameObject.AddComponent<UIWidget>();
        // The top anchor is 40 and the bottom anchor is 0.
        widget.topAnchor.absolute = 40;
        widget.bottomAnchor.absolute = 0;
        // The backing sprite is created inactive.
        Child(input.gameObject, "Back").AddComponent<UISprite>().gameObject.SetActive(false);
        return input;
    }

    static UISlider Slider(Component parent, string name, EventDelegate.Callback onChange) {
        UISlider slider = Add<UISlider>(parent, name);
        // Every change to the slider calls the given callback.
        slider.onChange.Add(new EventDelegate(onChange));
        return slider;
    }

    /// <summary>Toggles of one group (0: none), each tagged with its index and its name.</summary>
    static UIToggle[] Toggles(Component parent, string name, int group, EventDelegate.Callback onChange, params string[] names) {
        // The names decide the count. For example, Toggles(options, "Quality", 3, …, two names)
        // gives Quality0 and Quality1 in group 3, tagged 0 and 1 with their names.
        UIToggle[] toggles = new UIToggle[names.Length];
        for (int i = 0; i < names.Length; i++) {
            toggles[i] = Add<UIToggle>(parent, name + i);
            toggles[i].group = group;
            // Every toggle in a set shares one callback, and the Tag tells the handler which one
            // changed.
            toggles[i].onChange.Add(new EventDelegate(onChange));
            Tag tag = toggles[i].gameObject.AddComponent<Tag>();
            tag.IntValue = i;
            tag.StringValue = names[i];
        }
        return toggles;
    }

    /// <summary>
    /// Vehicles 0 (city bus, the first) and 1 (old taxi, 500 XP), each with five levels (level 2:
    /// the bus's training track; the taxi's are 0, 1, 3, 4 and 5, all in the open world) of 11
    /// missions: 1 to 4 bus stops or 1 to 2 taxi customers (no more than the open world holds),
    /// then free drive and a custom route; three paints, two upgrades, a streamed body.
    /// </summary>
    static GameDataProperties CreateGameData() {
        GameObject root = new GameObject("GameData");
        GameDataProperties data = root.AddComponent<GameDataProperties>();
        data.Vehicles = new VehicleProperties[] { Vehicle(root, 0, "City Bus", GameMode.eBus, 0), Vehicle(root, 1, "Old Taxi", GameMode.eTaxi, 500) };
        // The whole data tree is made an asset once and shared through GameData.
        Host.MakeAsset(root);
        return data;
    }

    static VehicleProperties Vehicle(GameObject root, int id, string name, GameMode mode, int unlockCost) {
        VehicleProperties v = Child(root, "Vehicle" + id).AddComponent<VehicleProperties>();
        v.ID = id;
        // The ID and DataIdx both take the same number.
        v.DataIdx = id;
        v.Name = name;
        v.UnlockCost = unlockCost;
        v.DirLeftSlot = 1;
        v.DirRightSlot = 2;
        // BodyMeshObject names the Body child that CarModel builds. BodyAsset is body plus the ID,
        // for example body1.
        v.MeshAssets = new StreamingMeshData[] { new StreamingMeshData { BodyAsset = "body" + id, BodyMeshObject = "Body" } };
        v.Paints = new PaintProperties[3];
        string[] colours = { "White", "Red", "Gold" };
        for (int i = 0; i < 3; i++) {
            // The unlock cost rises by 100 per paint: White 0, Red 100, Gold 200.
            v.Paints[i] = new PaintProperties { Name = colours[i], SpriteName = "Paint" + colours[i], Asset = "paint" + colours[i], UnlockCost = i * 100, Mat = new Material(), Vehicle = v };
            v.Paints[i].PaintData = new PaintRendererData[] { new PaintRendererData { RendererObject = "Body", MaterialSlot = 0 } };
        }
        v.Upgrades = new UpgradeProperties[] {
            new UpgradeProperties { Name = "Horn", UnlockCost = 0, Vehicle = v },
            new UpgradeProperties { Name = "Seatbelt", UnlockCost = 200, Vehicle = v }
        };
        v.Levels = new LevelProperties[5];
        for (int i = 4; i >= 0; i--) {
            v.Levels[i] = Child(v.gameObject, "Level" + i).AddComponent<LevelProperties>();
            // Taxi levels from index 2 on shift up by one. For the taxi, indices 0 to 4 give IDs
            // 0, 1, 3, 4 and 5; the bus keeps 0 to 4.
            int levelID = mode == GameMode.eTaxi && i >= 2 ? i + 1 : i;
            v.Levels[i].LevelData = new LevelData { LevelID = levelID, Name = "Level " + (i + 1), Missions = new MissionData[11] };
            for (int m = 0; m < 11; m++) {
                // MaxStops is m + 1, capped at 2 for the taxi and 4 otherwise. For a bus, m 0
                // gives 1 and m 3 or more gives 4; for the taxi, m 1 or more gives 2. Mission 9 is
                // free drive, still with the cap, and mission 10 is custom in the vehicle's own
                // mode.
                MissionData mission = new MissionData { Mode = m == 9 ? GameMode.eFreedrive : mode, MaxStops = Math.Min(m + 1, mode == GameMode.eTaxi ? 2 : 4), Custom = m == 10 };
                v.Levels[i].LevelData.Missions[m] = mission;
            }
            // Each level unlocks the next one, and level 4 has none.
            if (i < 4) v.Levels[i].UnlockLevel = v.Levels[i + 1];
        }
        return v;
    }
}
