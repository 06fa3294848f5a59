// The levels' content, the host's part: roads of waypoints, stops with their waiting spots, the
// HUD, and the vehicles (the bus: its doors, seats, cameras and parts) as the level scenes hold
// them.
using UnityEngine;
using static Scenes;

public static class Levels {
    /// <summary>The loaded level's manager and its road's waypoints, in driving order.</summary>
    public static BusGameManager Manager;
    public static TrafficWaypoint[] Road;

    /// <summary>
    /// The training track: waypoints W0 to W9, 10 m apart along z, with a crossing at W3 (on to
    /// W4Left, or W4Right off the route); a red light at W5; stops before W6 and W8; the finish at
    /// W9. A side road at W7 is closed to traffic.
    /// </summary>
    public static BusGameManager RouteLevel() {
        BusGameManager bgm = Common();
        GameObject crossing = new GameObject("Crossing");
        Child(crossing, "DirectionsPos").transform.position = new Vector3(0f, 5f, 30f);
        GameObject main = Child(crossing, "MainRoad");
        Road = new TrafficWaypoint[10];
        for (int i = 9; i >= 0; i--) {
            Road[i] = Waypoint(main, i == 4 ? "W4Left" : "W" + i, new Vector3(0f, 0f, i * 10f));
            if (i < 9) Road[i].Destinations = new TrafficWaypoint[] { Road[i + 1] };
        }
        TrafficWaypoint right = Waypoint(Child(crossing, "SideRoad"), "W4Right", new Vector3(10f, 0f, 40f));
        Road[3].Destinations = new TrafficWaypoint[] { Road[4], right };
        Road[5].Stop = true;
        Road[7].Destinations = new TrafficWaypoint[] { Road[8], right };
        WayPointHack hack = main.AddComponent<WayPointHack>();
        hack.From = Road[7];
        hack.To = Road[8];

        GameObject stops = new GameObject("Stops");
        bgm.BusStops = new BusStopTriggerArea[] {
            Stop(stops, "Stop1", new Vector3(4f, 0f, 55f), Road[6]), Stop(stops, "Stop2", new Vector3(4f, 0f, 75f), Road[8])
        };
        bgm.EndRoute = Road[9];
        return bgm;
    }

    /// <summary>
    /// The open world: cells 0 to 9 in a row (X), each with a road of three waypoints 30 m apart
    /// along z; bus stops and taxi stands at the middle waypoint of cells 2, 4, 6 and 8, reached
    /// from their lower side.
    /// </summary>
    public static BusGameManager OpenWorld() {
        BusGameManager bgm = Common();
        IWManager iw = new GameObject("IWManager").AddComponent<IWManager>();
        iw.Cells = new IWCell[10];
        Road = new TrafficWaypoint[30];
        for (int c = 0; c < 10; c++) {
            iw.Cells[c] = new GameObject("Cell" + c).AddComponent<IWCell>();
            iw.Cells[c].X = c;
            for (int w = 0; w < 3; w++) {
                int i = c * 3 + w;
                Road[i] = Waypoint(iw.Cells[c].gameObject, "C" + c + "W" + w, new Vector3(0f, 0f, i * 30f));
                if (i > 0) Road[i - 1].Destinations = new TrafficWaypoint[] { Road[i] };
            }
        }
        for (int c = 2; c < 10; c += 2) {
            BusStopTriggerArea stop = Stop(iw.Cells[c].gameObject, "Stop" + c, new Vector3(4f, 0f, (c * 3 + 1) * 30f - 5f), Road[c * 3 + 1]);
            TaxiStopArea stand = Stand(iw.Cells[c].gameObject, "Stand" + c, new Vector3(-4f, 0f, (c * 3 + 1) * 30f + 5f));
            iw.Cells[c].Destinations = new IWDestination[] {
                new IWDestination { Type = IWDestinationType.IWDestination1, Asset = stop, Waypoint = stop.Waypoint, AccessFrom = 0 },
                new IWDestination { Type = IWDestinationType.IWDestination2, Asset = stand, Waypoint = stop.Waypoint, AccessFrom = 0 }
            };
        }
        iw.gameObject.AddComponent<IWPlayer>().Cell = iw.Cells[0];
        return bgm;
    }

    /// <summary>The level's manager and its HUD, notification line, replay view and the vehicles it can spawn.</summary>
    static BusGameManager Common() {
        BusGameManager bgm = new GameObject("_GameManager_").AddComponent<BusGameManager>();
        bgm.GameData = GameData;
        bgm.Notification = new GameObject("Notification").AddComponent<SSNotification>();
        bgm.Notification.Label = bgm.Notification.gameObject.AddComponent<UILabel>();
        new GameObject("Climate").AddComponent<IWClimate>();
        new GameObject("UIHelper").AddComponent<UIHelper>();
        GameMenuHelper menu = new GameObject("GameMenu").AddComponent<GameMenuHelper>();
        menu.PassengerMoving = menu.gameObject.AddComponent<AudioSource>();
        menu.RouteDistance = Add<UILabel>(menu, "RouteDistance");
        menu.RouteDistance.gameObject.AddComponent<TweenScale>().enabled = false;
        menu.RequestStop = Child(menu.gameObject, "RequestStop");
        menu.RequestStop.SetActive(false);

        bgm.ReplayGUI = new GameObject("ReplayGUI");
        bgm.ReplayContinue = Add<UIButton>(bgm.ReplayGUI.transform, "Continue");
        bgm.ReplayCameras = new UIToggle[2];
        for (int i = 0; i < 2; i++) {
            bgm.ReplayCameras[i] = Add<UIToggle>(bgm.ReplayGUI.transform, "ReplayCamera" + i);
            bgm.ReplayCameras[i].gameObject.AddComponent<Tag>().IntValue = i;
            bgm.ReplayCameras[i].group = 1;
        }
        bgm.ReplayGUI.SetActive(false);
        bgm.DriverCamera = new GameObject("DriverCamera");
        bgm.Character = new GameObject("Driver");
        bgm.SpawnPoints = new Transform[] { new GameObject("Spawn").transform };
        bgm.Passengers = new GameObject[] { PassengerPrefab(false) };
        bgm.VehiclePrefabs = new PTSInputManager[] { BusPrefab(), TaxiPrefab() };
        bgm.PlayerInput = Hud();
        Manager = bgm;
        return bgm;
    }

    /// <summary>Tilt steering with accelerator and brake pedals, door buttons (all, front, rear), horn and engine start/stop.</summary>
    static PlayerInput Hud() {
        TiltPlayerInput hud = new GameObject("HUD").AddComponent<TiltPlayerInput>();
        hud.AccelObject = Add<UIWidget>(hud, "Accelerator").gameObject;
        hud.BrakeObject = Add<UIWidget>(hud, "Brake").gameObject;
        hud.DoorButtons = new UIButton[3];
        for (int i = 0; i < 3; i++) {
            hud.DoorButtons[i] = Add<UIButton>(hud, "Door" + (i - 1));
            hud.DoorButtons[i].gameObject.AddComponent<Tag>().IntValue = i - 1;
            hud.DoorButtons[i].gameObject.AddComponent<UISprite>();
            hud.DoorButtons[i].onClick.Add(new EventDelegate(hud.OnDoorButton));
        }
        hud.HornButton = Child(hud.gameObject, "Horn");
        hud.EngineButton = Child(hud.gameObject, "Engine");
        hud.EngineStartIcon = Child(hud.EngineButton, "Start");
        hud.EngineStopIcon = Child(hud.EngineButton, "Stop");
        return hud;
    }

    static TrafficWaypoint Waypoint(GameObject parent, string name, Vector3 position) {
        TrafficWaypoint wp = Child(parent, name).AddComponent<TrafficWaypoint>();
        wp.transform.position = position;
        wp.gameObject.AddComponent<Collider>();
        return wp;
    }

    /// <summary>A stop facing along the road, three waiting spots beside it.</summary>
    static BusStopTriggerArea Stop(GameObject parent, string name, Vector3 position, TrafficWaypoint wp) {
        BusStopTriggerArea stop = Child(parent, name).AddComponent<BusStopTriggerArea>();
        stop.transform.position = position;
        stop.gameObject.AddComponent<Collider>();
        stop.StopEffect = Child(stop.gameObject, "StopEffect");
        stop.StopEffect.SetActive(false);
        stop.WaitingSpots = new Transform[3];
        for (int i = 0; i < 3; i++) {
            stop.WaitingSpots[i] = Child(stop.gameObject, "Spot" + i).transform;
            stop.WaitingSpots[i].localPosition = new Vector3(1.5f, 0f, i - 1f);
        }
        stop.Waypoint = wp;
        return stop;
    }

    /// <summary>A taxi stand: its customer appears at the spawn point, a place to walk to.</summary>
    static TaxiStopArea Stand(GameObject parent, string name, Vector3 position) {
        TaxiStopArea stand = Child(parent, name).AddComponent<TaxiStopArea>();
        stand.transform.position = position;
        stand.gameObject.AddComponent<Collider>();
        stand.Effect = Child(stand.gameObject, "Effect");
        stand.SpawnPoint = Add<NPCMovementTarget>(stand, "SpawnPoint").transform;
        stand.SpawnPoint.localPosition = new Vector3(-1f, 0f, 0f);
        stand.Passengers = new GameObject[] { PassengerPrefab(true) };
        return stand;
    }

    static GameObject Marker(string name) {
        GameObject marker = new GameObject(name);
        Host.MakeAsset(marker);
        return marker;
    }

    /// <summary>A person that walks, falls as a ragdoll, is recorded, and holds on with both hands; a taxi customer also looks at its taxi.</summary>
    static GameObject PassengerPrefab(bool customer) {
        GameObject p = new GameObject(customer ? "Customer" : "Passenger");
        NPCMovement npc = customer ? p.AddComponent<NPCTaxiMovement>() : p.AddComponent<NPCMovement>();
        if (customer) p.AddComponent<NPCCharacterLookAt>();
        npc.Animator = p.AddComponent<Animator>();
        p.AddComponent<CharacterController>().enabled = false;
        npc.HitTrigger = Child(p, "HitTrigger").AddComponent<Collider>();
        RagdollHelper ragdoll = p.AddComponent<RagdollHelper>();
        ragdoll.SkeletonRoot = Child(p, "Skeleton");
        foreach (string bone in new[] { "Hips", "Spine", "LoArm_R", "LoArm_L" }) Child(ragdoll.SkeletonRoot, bone).AddComponent<Rigidbody>();
        p.AddComponent<SceneRecorder>().enabled = false;
        p.AddComponent<Tag>();
        npc.RightHandIK = Child(p, "RightGrip").transform;
        npc.RightHandIK.gameObject.AddComponent<HingeJoint>();
        npc.LeftHandIK = Child(p, "LeftGrip").transform;
        npc.LeftHandIK.gameObject.AddComponent<HingeJoint>();
        Host.MakeAsset(p);
        return p;
    }

    static T Part<T>(Component parent, string name, float x, float z) where T : Component {
        T part = Add<T>(parent, name);
        part.transform.localPosition = new Vector3(x, 0f, z);
        return part;
    }

    /// <summary>
    /// What every vehicle has: drivetrain, wheels, direction lights, a chase and a driver's view,
    /// two replay cameras and a hit camera (following what it is given), camera tween places, the
    /// direction and finish markers, its front door and its trigger.
    /// </summary>
    static T Vehicle<T>(string name) where T : BusInputManager {
        GameObject go = new GameObject(name);
        go.AddComponent<Rigidbody>();
        go.AddComponent<Drivetrain>();
        go.AddComponent<CarDynamics>();
        Axles axles = go.AddComponent<Axles>();
        axles.allWheels = new Wheel[4];
        for (int i = 0; i < 4; i++) (axles.allWheels[i] = Add<Wheel>(axles, "Wheel" + i)).suspensionRate = 1f;
        TurnSignals signals = go.AddComponent<TurnSignals>();
        signals.LeftLights = new GameObject[] { Child(go, "LeftLight") };
        signals.RightLights = new GameObject[] { Child(go, "RightLight") };

        T vehicle = go.AddComponent<T>();
        vehicle.MainCamera = Add<Camera>(vehicle, "MainCamera");
        vehicle.MainCamera.gameObject.AddComponent<TweenTransform>().enabled = false;
        vehicle.MainCamera.GetComponent<TweenTransform>().duration = 0.5f;
        vehicle.HitCameras = new Camera[] { Add<Camera>(vehicle, "HitCamera") };
        vehicle.HitCameras[0].gameObject.AddComponent<CameraSmoothFollow>().enabled = false;
        vehicle.HitCameras[0].gameObject.SetActive(false);
        vehicle.ReplayCameras = new Camera[] { Add<Camera>(vehicle, "Replay0"), Add<Camera>(vehicle, "Replay1") };
        foreach (Camera c in vehicle.ReplayCameras) c.gameObject.SetActive(false);
        vehicle.CameraPositions = new Transform[] { Part<Transform>(vehicle, "ChaseView", 0f, -10f), Part<Transform>(vehicle, "DriverView", -1f, 1f) };
        vehicle.FirstPersonCameras = new bool[] { false, true };
        vehicle.FirstPersonObjects = new GameObject[] { Child(go, "Cockpit") };
        vehicle.StopCameras = new Transform[] { Part<Transform>(vehicle, "StopView0", 8f, 0f), Part<Transform>(vehicle, "StopView1", 8f, 8f) };
        vehicle.ToCameraPos = Part<Transform>(vehicle, "ToCamera", 6f, 0f);
        vehicle.FromCameraPos = Child(go, "FromCamera").transform;
        vehicle.DirectionPrefabs = new GameObject[] { Marker("ArrowLeft"), Marker("ArrowRight"), Marker("ArrowStraight") };
        vehicle.FinishPrefab = Marker("Finish");
        vehicle.DoorsAnimator = Add<Animator>(vehicle, "FrontDoorLeaf");
        vehicle.AdditionalDoors = new Animator[0];
        vehicle.BodyParts = new string[] { "Hips", "Spine" };
        vehicle.InteriorLights = new Light[] { Add<Light>(vehicle, "InteriorLight") };
        vehicle.ExtraLeaveTargets = new Transform[0];
        Add<Collider>(vehicle, "Trigger").gameObject.AddComponent<BusTrigger>();
        Host.MakeAsset(go);
        return vehicle;
    }

    /// <summary>
    /// The city bus: front and rear doors (right side) leading in to the aisle and out to an exit
    /// each, three seats and a standing place, displays, sounds and interior colliders.
    /// </summary>
    static BusInputManager BusPrefab() {
        BusInputManager bus = Vehicle<BusInputManager>("Bus");
        LCDHelper lcd = bus.gameObject.AddComponent<LCDHelper>();
        lcd.Long = new LCDText[] { Add<LCDText>(lcd, "FrontDisplay") };
        lcd.Short = new LCDText[] { Add<LCDText>(lcd, "NumberDisplay") };
        bus.FinalTargets = new NPCMovementTarget[4];
        for (int i = 0; i < 4; i++) {
            BusFinalTarget seat = Part<BusFinalTarget>(bus, "Seat" + i, i < 3 ? -0.8f : 0.5f, 3f - 2f * i);
            seat.Sit = i < 3;
            bus.FinalTargets[i] = seat;
        }
        BusPathFinderTarget aisle = Part<BusPathFinderTarget>(bus, "Aisle", 0f, 1f);
        aisle.NextTargets = bus.FinalTargets;
        bus.BusDoorAreas = new NPCMovementTarget[] { Part<NPCMovementTarget>(bus, "FrontDoor", 1.5f, 4f), Part<NPCMovementTarget>(bus, "RearDoor", 1.5f, -2f) };
        bus.LeaveTargets = new Transform[] { Part<Transform>(bus, "FrontExit", 2.5f, 4f), Part<Transform>(bus, "RearExit", 2.5f, -2f) };
        for (int i = 0; i < 2; i++) {
            bus.BusDoorAreas[i].ChangeParent = true;
            bus.BusDoorAreas[i].NextTargets = new NPCMovementTarget[] { aisle };
            Part<NPCMovementTarget>(bus.LeaveTargets[i], "Out", 1f, 0f).ChangeParent = true;
        }
        bus.AdditionalDoors = new Animator[] { Add<Animator>(bus, "RearDoorLeaf") };
        bus.DoorsAudio = Add<AudioSource>(bus, "DoorsSound");
        bus.HornAudio = Add<AudioSource>(bus, "Horn");
        bus.RequestStop = Add<AudioSource>(bus, "StopRequest");
        bus.InteriorCollider = Add<Collider>(bus, "Interior");
        bus.EntryCollider = Add<Collider>(bus, "Entry");
        return bus;
    }

    /// <summary>
    /// The old taxi: a customer gets in on either side (the entry, then on to the back seat) and
    /// out through the nearer side's exit.
    /// </summary>
    static TaxiInputManager TaxiPrefab() {
        TaxiInputManager taxi = Vehicle<TaxiInputManager>("Taxi");
        taxi.BodyParts = new string[] { "Hips" };
        BusFinalTarget seat = Part<BusFinalTarget>(taxi, "BackSeat", 0f, -1f);
        seat.Sit = true;
        taxi.FinalTargets = new NPCMovementTarget[2];
        for (int i = 0; i < 2; i++) {
            NPCMovementTarget entry = Part<NPCMovementTarget>(taxi, i == 0 ? "LeftEntry" : "RightEntry", i == 0 ? -1.5f : 1.5f, -1f);
            entry.ChangeParent = true;
            entry.NextTargets = new NPCMovementTarget[] { Part<TaxiPathTarget>(taxi, entry.name + "Step", i == 0 ? -0.5f : 0.5f, -1f) };
            entry.NextTargets[0].NextTargets = new NPCMovementTarget[] { seat };
            taxi.FinalTargets[i] = entry;
        }
        taxi.TaxiEntryTarget = taxi.FinalTargets[0];
        taxi.LeaveTargets = new Transform[] { Child(taxi.gameObject, "Exits").transform };
        TaxiLeaveTarget seatOut = Part<TaxiLeaveTarget>(taxi, "SeatOut", 0f, -1f);
        seatOut.Taxi = taxi;
        seatOut.NextTargets = new NPCMovementTarget[2];
        for (int i = 0; i < 2; i++) {
            TaxiLeaveTarget exit = Part<TaxiLeaveTarget>(taxi.LeaveTargets[0], i == 0 ? "LeftExit" : "RightExit", i == 0 ? -1.5f : 1.5f, -1f);
            exit.Taxi = taxi;
            seatOut.NextTargets[i] = exit;
        }
        taxi.TaxiExitTarget = seatOut;
        return taxi;
    }
}
