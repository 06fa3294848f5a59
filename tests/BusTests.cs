/*
 * Drives bus levels the way the menu starts them, and checks what the player sees and what is
 * kept. BusLevel writes the chosen vehicle, level and mission into the game data, loads the scene
 * and finds the bus. Pass, ServeStop and Depart then move the bus onto waypoints and stops through
 * Host triggers, taps and key presses. Run steps frames and collects each new notification in
 * Seen. The tests compare those messages, the bus score, saved stats after a reload, camera
 * switches, replays after a hard brake or a hit, and which open-world stops are armed.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>A level as the game starts it from the menu: the player's vehicle, level and mission chosen.</summary>
public class BusLevel {
    /// <summary>
    /// The data folder from TestHost.Start; TestHost.NewRun is given it again so that a later run
    /// reloads what this one saved.
    /// </summary>
    public readonly string Dir;
    public readonly LocalPlayer Local;
    public readonly BusInputManager Bus;
    /// <summary>
    /// The collider of the bus's BusTrigger child, passed as the bus side of every Host.Trigger
    /// call.
    /// </summary>
    public readonly Collider Trigger;

    public BusLevel(string scene, int level, int mission, int vehicle = 0) {
        Dir = TestHost.Start();
        Scenes.Register();
        Local = LocalPlayer.Instance();
        Local.VehicleID = vehicle;
        VehicleProperties vp = Scenes.GameData.GetVehicle(vehicle);
        vp.ActiveLevel = level;
        // MaxMission starts at the chosen mission; the route test expects it raised from 1 to 2
        // once that mission is completed.
        vp.Levels[level].MaxMission = mission;
        vp.Levels[level].ActiveMission = mission;
        // A negative mission leaves the player with no active mission.
        Local.ActiveMission = mission < 0 ? null : vp.Levels[level].LevelData.Missions[mission];
        Host.LoadScene(scene);
        // Two frames pass before the lookups below, so the objects of the loaded scene are in
        // place.
        Host.Step(2);
        // Takes the first BusInputManager found, so the scene is expected to hold exactly one bus.
        Bus = Object.FindObjectsOfType<BusInputManager>()[0];
        Trigger = Bus.GetComponentInChildren<BusTrigger>().GetComponent<Collider>();
    }

    public Drivetrain Drivetrain { get { return Bus.GetComponent<Drivetrain>(); } }

    /// <summary>The bus drives over the waypoint.</summary>
    public void Pass(params int[] waypoints) {
        foreach (int i in waypoints) {
            // Each waypoint in turn: the bus is placed on it, enters its collider and one frame
            // runs, so waypoints are reached in the order given.
            Bus.transform.position = Levels.Road[i].transform.position;
            Host.Trigger(Trigger, Levels.Road[i].GetComponent<Collider>(), true);
            Host.Step();
        }
    }

    public string Message { get { return Levels.Manager.Notification.Label.text; } }
    public List<string> Seen = new List<string>();

    public void Run(float seconds) {
        // Assumes 30 frames per second and rounds up by the float comparison. Run(8.1f) gives 243
        // steps and Run(0.25f) gives 8 (i < 7.5).
        for (int i = 0; i < seconds * 30; i++) {
            Host.Step();
            string text = Message;
            // A message is added only when it is non-empty and differs from the last one added.
            // Frames that keep showing it count once, but the same text after a different one is
            // added again, as the stop message is in the route test.
            if (text != string.Empty && (Seen.Count == 0 || Seen[Seen.Count - 1] != text)) Seen.Add(text);
        }
    }

    /// <summary>The bus stops at the stop and opens all its doors; its passengers come and go.</summary>
    public void ServeStop(BusStopTriggerArea stop) {
        Bus.transform.position = stop.transform.position - new Vector3(3f, 0f, 0f);
        // The speed is zeroed before the stop's trigger fires, so the bus is standing when it
        // enters the stop; Space then works the doors and 12 seconds are left for boarding.
        Drivetrain.velo = 0f;
        Host.Trigger(Trigger, stop.GetComponent<Collider>(), true);
        Host.PressKey(KeyCode.Space);
        Run(12f);
    }

    /// <summary>The player presses the accelerator until the bus leaves, then closes the doors.</summary>
    public void Depart() {
        // The accelerator is held for 2 seconds and released, then Space is pressed again and one
        // more second runs.
        Host.Press(Levels.Manager.PlayerInput.GetComponent<TiltPlayerInput>().AccelObject, true);
        Run(2f);
        Host.Press(Levels.Manager.PlayerInput.GetComponent<TiltPlayerInput>().AccelObject, false);
        Host.PressKey(KeyCode.Space);
        Run(1f);
    }
}

public class BusTests {
    static int Score(BusLevel level) {
        return level.Bus.Score;
    }

    [Fact]
    public void RouteMissionServesStopsAndSavesXPAndUnlocks() {
        // TrainingTrack, vehicle 0 (the default), level 2, mission 1.
        BusLevel level = new BusLevel("TrainingTrack", 2, 1);
        level.Pass(0, 1, 2, 3, 4, 5);
        level.ServeStop(Levels.Manager.BusStops[0]);
        level.Depart();
        level.Pass(6, 7);
        level.ServeStop(Levels.Manager.BusStops[1]);
        foreach (NPCMovement p in level.Bus.gameObject.GetComponentsInChildren<NPCMovement>(false)) {
            // Each passenger still on board sits or stands as its final target's Sit flag says.
            Assert.Equal(((BusFinalTarget)p.LastTarget).Sit, p.Animator.GetBool("Sit"));
        }
        level.Depart();
        level.Pass(8, 9);
        level.Run(8.1f);

        // The red-light notice comes from waypoints 0 to 5. Three passengers board at the first
        // stop; one boards and one leaves at the second, so four are carried, and the mission pays
        // 18 XP.
        Assert.Equal(new List<string> {
            "你必须在红灯前停下来!", "公共汽车站到了，请停车，停车时打开车门！", "3 乘客进入", "你可以开始开车了!",
            "公共汽车站到了，请停车，停车时打开车门！", "1 乘客进入, 1 乘客离开", "你可以开始开车了!", "路线完成，乘客们 4",
            "Mission completed! +18 XP"
        }, level.Seen);
        // The four passengers from the route are counted in the profile's stats.
        Assert.Equal(4, level.Local.ActiveProfile.GetNextStats().BusPassengers);
        Assert.Equal("Menu", Host.Scene);
        // A new run on the same folder must load the saved progress: 18 XP on both the player and
        // the bus, and level 2's MaxMission raised from 1 to 2.
        TestHost.NewRun(level.Dir);
        Scenes.Register();
        Assert.True(LocalPlayer.Instance().Load(Scenes.GameData));
        Assert.Equal(18, LocalPlayer.Instance().XP);
        Assert.Equal(18, Scenes.GameData.GetVehicle(0).XP);
        Assert.Equal(2, Scenes.GameData.GetVehicle(0).Levels[2].MaxMission);
    }

    [Fact]
    public void TiltPedalsAndStartStopDriveTheDrivetrain() {
        BusLevel level = new BusLevel("TrainingTrack", 2, 1);
        TiltPlayerInput hud = (TiltPlayerInput)Levels.Manager.PlayerInput;
        float throttle, brake, steer, handbrake;
        // An x tilt of 0.3 is expected to steer 0.6 and 0.9 to steer 1, so steering is twice the
        // tilt, capped at 1.
        Host.SetAcceleration(new Vector3(0.3f, 0f, 0f));
        Host.Press(hud.AccelObject, true);
        level.Run(0.25f);
        hud.GetInput(out throttle, out brake, out steer, out handbrake);
        Assert.Equal(0.6f, steer, 4);
        // After 8 frames with the pedal held, the throttle is near 0.5; half a second more brings
        // it and the drivetrain to 1.
        Assert.Equal(0.5f, throttle, 1);
        Host.SetAcceleration(new Vector3(0.9f, 0f, 0f));
        level.Run(0.5f);
        hud.GetInput(out throttle, out brake, out steer, out handbrake);
        Assert.Equal(1f, steer);
        Assert.Equal(1f, level.Drivetrain.throttle);

        Host.Press(hud.AccelObject, false);
        // Holding the engine button for a second stops the engine (rpm 0, start icon shown); a
        // fresh press for 0.2 seconds starts it again at or above minRPM.
        Host.Press(hud.EngineButton, true);
        level.Run(1f);
        Assert.Equal(0f, level.Drivetrain.rpm);
        Assert.True(hud.EngineStartIcon.activeSelf);
        Host.Press(hud.EngineButton, false);
        Host.Press(hud.EngineButton, true);
        level.Run(0.2f);
        Assert.True(level.Drivetrain.rpm >= level.Drivetrain.minRPM);
    }

    [Fact]
    public void CamerasCycleOnTheRoadAndAtAStop() {
        BusLevel level = new BusLevel("TrainingTrack", 2, 1);
        Assert.Equal(2, level.Bus.GetMaxCameras());
        // ChangeCamera returns the new index and wraps after the last of two; index 1 turns on the
        // first-person objects and index 0 turns them off.
        Assert.Equal(1, level.Bus.ChangeCamera());
        Assert.True(level.Bus.FirstPersonObjects[0].activeSelf);
        Assert.Equal(0, level.Bus.ChangeCamera());
        Assert.False(level.Bus.FirstPersonObjects[0].activeSelf);

        level.Pass(0, 1, 2, 3, 4, 5);
        level.ServeStop(Levels.Manager.BusStops[0]);
        // At a stop, index 1 places the main camera at the second stop camera.
        Assert.Equal(1, level.Bus.ChangeCamera());
        Assert.Equal(level.Bus.StopCameras[1].position, level.Bus.MainCamera.transform.position);
        Assert.Equal(0, level.Bus.ChangeCamera());
    }

    [Fact]
    public void ArrowShowsTheTurnAndRedLightCostsAPoint() {
        BusLevel level = new BusLevel("TrainingTrack", 2, 1);
        // Road 7 leads only to road 8, and the arrow tested below shows that turn.
        Assert.Equal(new[] { Levels.Road[8] }, Levels.Road[7].Destinations);
        level.Pass(0);
        Assert.Null(GameObject.Find("ArrowLeft"));
        // The arrow is missing just after waypoint 0 and appears at (0, 5, 30) only after a
        // further 1.1 seconds (33 frames).
        level.Run(1.1f);
        Assert.Equal(new Vector3(0f, 5f, 30f), GameObject.Find("ArrowLeft").transform.position);
        level.Pass(1, 2, 3, 4, 5);
        // Going through waypoints 1 to 5 runs the red light, which takes the score from 0 to -1.
        Assert.Equal(-1, Score(level));
        Assert.Equal("你必须在红灯前停下来!", level.Message);
    }

    [Fact]
    public void HardBrakeThrowsPassengersIntoAReplayUntilContinue() {
        BusLevel level = new BusLevel("TrainingTrack", 2, 1);
        // A third replay camera, which has no toggle.
        level.Bus.ReplayCameras = new[] { level.Bus.ReplayCameras[0], level.Bus.ReplayCameras[1], new GameObject("Replay2").AddComponent<Camera>() };
        level.Pass(0, 1, 2, 3, 4);
        level.ServeStop(Levels.Manager.BusStops[0]);
        level.Depart();
        Host.Press(Levels.Manager.PlayerInput.GetComponent<TiltPlayerInput>().AccelObject, true);
        // Four seconds of throttle and then a zero speed give the sudden stop that counts as a
        // hard brake.
        level.Run(4f);
        int before = Score(level);
        level.Drivetrain.velo = 0f;
        level.Run(0.1f);
        NPCMovement passenger = level.Bus.GetComponentInChildren<NPCMovement>();
        Assert.Contains("发生危险情况，乘客受伤了！", level.Seen);
        // Three crashes and a score three lower, matching the three passengers who boarded at the
        // first stop.
        Assert.Equal(3, level.Local.ActiveProfile.GetNextStats().CrashCount);
        Assert.Equal(before - 3, Score(level));
        Assert.True(passenger.GetComponent<RagdollHelper>().Ragdolled);
        Transform hips = GameManager.FindChildTransform("Hips", passenger.transform);
        // The hips position at the moment of the crash; after Continue the passenger must be back
        // at exactly this point.
        Vector3 seat = hips.position;
        level.Run(1f);
        // Shifting the passenger up by 1 checks that Continue restores the saved pose instead of
        // keeping where the body ended up.
        passenger.transform.position += new Vector3(0f, 1f, 0f);

        level.Run(1.1f);
        // The replay screen opens 2.1 seconds after the crash.
        Assert.True(Levels.Manager.ReplayGUI.activeSelf);
        level.Run(0.5f);
        Vector3 early = hips.position;
        level.Run(1f);
        Assert.NotEqual(early, hips.position);
        Assert.True(level.Bus.ReplayCameras[0].gameObject.activeSelf);
        // While replaying, the right hand's hinge joint has no body attached.
        Assert.Null(passenger.RightHandIK.GetComponent<HingeJoint>().connectedBody);
        // Tapping the second replay button makes its camera the only active one of the first two.
        Host.Tap(Levels.Manager.ReplayCameras[1]);
        Assert.True(level.Bus.ReplayCameras[1].gameObject.activeSelf);
        Assert.False(level.Bus.ReplayCameras[0].gameObject.activeSelf);
        Host.Tap(Levels.Manager.ReplayContinue);
        Assert.False(Levels.Manager.ReplayGUI.activeSelf);
        Assert.Equal(seat, hips.position);
        Assert.False(level.Bus.GetComponent<Rigidbody>().isKinematic);
        Assert.True(passenger.Animator.enabled);
    }

    [Fact]
    public void OpeningTheRearDoorDrawsBoardersStandingByIt() {
        BusLevel level = new BusLevel("TrainingTrack", 2, 1);
        level.Pass(0, 1, 2, 3, 4, 5);
        BusStopTriggerArea stop = Levels.Manager.BusStops[0];
        level.Bus.transform.position = stop.transform.position - new Vector3(3f, 0f, 0f);
        Host.Trigger(level.Trigger, stop.GetComponent<Collider>(), true);
        TiltPlayerInput hud = (TiltPlayerInput)Levels.Manager.PlayerInput;
        Host.Tap(hud.DoorButtons[1]);
        level.Run(0.6f);
        NPCMovementTarget rear = level.Bus.BusDoorAreas[1];
        foreach (NPCMovement npc in stop.Passengers) npc.transform.position = rear.transform.position + new Vector3(0.5f, 0f, 0f);
        Host.Tap(hud.DoorButtons[2]);
        Assert.Contains(rear, stop.Passengers.ConvertAll(npc => npc.LastTarget));
    }

    [Fact]
    public void HittingAChosenBoarderKnocksItOutReplaysTheHitAndLeavesItBehind() {
        BusLevel level = new BusLevel("IW_World", 0, 1);
        // The stop that belongs to the open-world cell holding waypoint 7.
        BusStopTriggerArea stop = Levels.Road[7].GetComponentInParent<IWCell>().GetComponentInChildren<BusStopTriggerArea>();
        level.Pass(0, 1, 2, 3);
        NPCMovement waiting = stop.Passengers[0];
        // The bus's trigger meets the waiting passenger's hit trigger, which counts as running
        // them over.
        Host.Trigger(level.Trigger, waiting.HitTrigger, true);
        Assert.Equal("哦不，你撞到行人了！", level.Message);
        Assert.Equal(-1, Score(level));
        // The hit passenger leaves the stop's list and its Tag value is cleared.
        Assert.DoesNotContain(waiting, stop.Passengers);
        Assert.Null(waiting.GetComponent<Tag>().ObjectValue);

        level.Run(2.1f);
        CameraSmoothFollow follow = level.Bus.HitCameras[0].GetComponent<CameraSmoothFollow>();
        Assert.True(level.Bus.HitCameras[0].gameObject.activeSelf);
        // About two seconds after the hit, the first hit camera follows the victim's Hips.
        Assert.Equal("Hips", follow.Target.name);
        Host.Tap(Levels.Manager.ReplayContinue);
        // Continue turns off both the follow script and the hit camera.
        Assert.False(follow.enabled);
        Assert.False(level.Bus.HitCameras[0].gameObject.activeSelf);

        level.Pass(4, 5, 6);
        level.ServeStop(stop);
        // Only the two remaining passengers board, and the hit one never ends up under the bus.
        Assert.Contains("2 乘客进入", level.Seen);
        Assert.Null(waiting.GetComponentInParent<BusInputManager>());
    }

    [Fact]
    public void OpenWorldRouteArmsItsStopsInTurnAndFinishesBeyondTheLast() {
        BusLevel level = new BusLevel("IW_World", 0, 1);
        Assert.False(GameMenuHelper.Instance.RequestStop.activeSelf);
        BusStopTriggerArea first = Levels.Road[7].GetComponentInParent<IWCell>().GetComponentInChildren<BusStopTriggerArea>();
        BusStopTriggerArea last = Levels.Road[13].GetComponentInParent<IWCell>().GetComponentInChildren<BusStopTriggerArea>();
        level.Pass(0, 1, 2, 3);
        // After waypoints 0 to 3 the first stop is armed and shows its effect, while the last stop
        // stays in its reset state.
        Assert.False(first.Reset);
        Assert.True(first.StopEffect.activeSelf);
        Assert.True(last.Reset);
        level.Pass(4, 5, 6, 7, 8, 9, 10, 11, 12);
        // By waypoint 12 the last stop is armed and a Finish object exists; waypoints 13 to 15 and
        // 3.1 seconds end the mission.
        Assert.False(last.Reset);
        Assert.NotNull(GameObject.Find("Finish"));
        level.Pass(13, 14, 15);
        level.Run(3.1f);
        Assert.StartsWith("Mission completed!", level.Message);
    }

    [Fact]
    public void FreeDriveArmsTheStopsOfCellsAheadFromTheirSide() {
        // Mission 9 on IW_World is free driving.
        BusLevel level = new BusLevel("IW_World", 0, 9);
        BusStopTriggerArea stop = Levels.Road[7].GetComponentInParent<IWCell>().GetComponentInChildren<BusStopTriggerArea>();
        BusStopTriggerArea farther = Levels.Road[13].GetComponentInParent<IWCell>().GetComponentInChildren<BusStopTriggerArea>();
        level.Pass(0, 1, 2, 3);
        // After waypoints 0 to 3 only the stop in the cell ahead is armed, not the farther one.
        Assert.False(stop.Reset);
        Assert.True(farther.Reset);
        level.Pass(4, 5, 6);
        level.ServeStop(stop);
        Assert.Contains("公共汽车站到了，请停车，停车时打开车门！", level.Seen);
    }
}
