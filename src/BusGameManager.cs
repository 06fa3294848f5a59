using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The level scene's start: it takes the player, the game data, the notification line and the
/// HUD, starts the run's stats, spawns the player's vehicle at the mission's spawn point and
/// initializes it, gives it its route and ends the mission.
/// </summary>
public class BusGameManager : GameManager {
    public LocalPlayer Local;
    public GameDataProperties GameData;
    public SSNotification Notification;
    public Stats Stats;
    public TrafficWaypoint EndRoute;  // the finish; a route level sets it in the scene
    public UIToggle[] ReplayCameras;
    public UIButton ReplayContinue;
    public GameObject ReplayGUI;
    public GameObject[] Passengers;  // what waiting passengers are made from
    public PTSInputManager[] VehiclePrefabs;  // by the vehicles' DataIdx
    public Transform[] SpawnPoints;
    public PlayerInput PlayerInput;
    public BusStopTriggerArea[] BusStops = new BusStopTriggerArea[0];  // a route level's stops, in order
    public GameObject DriverCamera;
    public GameObject Character;

    PTSInputManager _vehicle;
    List<BusRouteData> _route;

    protected override void Awake() {
        base.Awake();
        Local = LocalPlayer.Instance();
    }

    void Start() {
        Stats = Local.ActiveProfile.AddStats();
        VehicleProperties vp = GameData.GetVehicle(Local.VehicleID);
        if (IWClimate.Instance != null) IWClimate.Instance.Night = vp.GetActiveLevel().DayTime == 2;

        MissionData mission = Local.ActiveMission;
        Transform spawn = SpawnPoints[mission != null && mission.SpawnPoint >= 0 ? mission.SpawnPoint : 0];
        _vehicle = Instantiate<PTSInputManager>(VehiclePrefabs[vp.DataIdx], spawn.position, spawn.rotation);
        _vehicle.Initialize(vp, PlayerInput, Local.DriveCam, (int)Local.Gearbox);

        if (BusStops.Length == 0 && GetGameMode() == GameMode.eBus && IWManager.Instance != null) {
            StartCoroutine(StartOpenWorldRoute(mission.MaxStops));
        }
    }

    // The vehicle listens to the open world's route from its Start, a frame later.
    IEnumerator StartOpenWorldRoute(int stops) {
        yield return null;
        IWManager.Instance.BuildRoute(stops, IWDestinationType.IWDestination1, 2);
        IWManager.Instance.SetRouteTarget(0);
    }

    /// <summary>A route level's stops for the mission (all of them without a limit), armed; empty in the open world.</summary>
    public List<BusRouteData> GetRoute() {
        if (_route == null) {
            _route = new List<BusRouteData>();
            MissionData mission = Local.ActiveMission;
            int count = mission != null && mission.MaxStops >= 0 ? Math.Min(mission.MaxStops, BusStops.Length) : BusStops.Length;
            for (int i = 0; i < count; i++) {
                BusStops[i].Initialize(Passengers);
                _route.Add(new BusRouteData(BusStops[i].Waypoint, BusStops[i], new List<TrafficWaypoint>()));
            }
        }
        return _route;
    }

    public GameMode GetGameMode() {
        return Local.ActiveMission != null ? Local.ActiveMission.Mode : GameMode.eFreedrive;
    }

    /// <summary>
    /// The score goes to the player's and the vehicle's XP (doubled with double XP); a success
    /// unlocks the level's next mission, and the next level once this one has reached that level's
    /// UnlockMission. Saved, said, and back to the menu.
    /// </summary>
    public void OnMissionCompleted(bool success) {
        MissionData mission = Local.ActiveMission;
        if (mission != null) mission.Success = success;
        VehicleProperties vp = GameData.GetVehicle(Local.VehicleID);
        LevelProperties level = vp.GetActiveLevel();

        int xp = Math.Max(0, _vehicle.Score);
        if (Local.IsDoubleXP()) xp *= 2;
        Local.XP += xp;
        vp.XP += xp;

        if (success && level.ActiveMission >= level.MaxMission) {
            level.MaxMission = level.ActiveMission + 1;
            LevelProperties next = level.UnlockLevel;
            if (next != null && next.MaxMission < 0 && level.MaxMission >= next.UnlockMission) next.MaxMission = 0;
        }
        Local.Save(GameData);

        Notification.Add((success ? "Mission completed! +" : "Mission failed! +") + xp + " XP", true);
        vp_Timer.In(Notification.TimeLeft, delegate() {
            PTSGlobals.NextLevelName = "Menu";
            SceneManager.LoadScene("LevelLoader");
        });
    }

    /// <summary>Every stop can be armed again.</summary>
    public void ResetBusStops() {
        foreach (BusStopTriggerArea stop in FindObjectsOfType<BusStopTriggerArea>()) stop.Rearm();
    }

    /// <summary>People within 20 m turn to the horn.</summary>
    public void NotifyNPCHorn(Transform source) {
        foreach (NPCMovement npc in FindObjectsOfType<NPCMovement>()) {
            if ((npc.transform.position - source.position).sqrMagnitude < 20f * 20f) npc.TurnTo(source.position);
        }
    }

    /// <summary>The vehicle passed the waypoint: the open world follows it; the finish ends the route.</summary>
    public void NotifyMovement(TrafficWaypoint wp) {
        if (IWManager.Instance != null) IWManager.Instance.PlayerPassed(wp);
        BusInputManager bus = _vehicle as BusInputManager;
        if (wp == EndRoute && bus != null) bus.FinishBusRoute();
    }

    public void ShowDriverCamera(bool show) {
        if (DriverCamera != null) DriverCamera.SetActive(show);
    }

    public void EnableCharacter(bool enable, bool b) {
        if (Character != null) Character.SetActive(enable);
    }

    /// <summary>The HUD's driver view shows only while the vehicle is free to move, not while it stands at a stop.</summary>
    public void UpdateUICamera() {
        ShowDriverCamera(!_vehicle.GetComponent<Rigidbody>().isKinematic);
    }
}
