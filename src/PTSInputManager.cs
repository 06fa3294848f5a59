/*
 * Drives the player's vehicle and handles pedestrian hits. Each FixedUpdate reads the pedals
 * through GetInput and writes throttle and brake into the Drivetrain. Input stays zero until
 * Initialize supplies a PlayerInput, and again while a replay runs. A hit moves through three
 * steps: PedestrianHit sets _recording and freezes the body, OnHitRecordFinished sets _replay and
 * shows the hit camera, and OnHitContinue clears both and restores physics. The camera index is
 * shared by ChangeCamera, ApplyCamera and IsFirstPersonCamera.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The player's vehicle: each physics step it reads the player input and drives the drivetrain;
/// it keeps the score, cycles the vehicle's views, and hands on the triggers its BusTrigger
/// enters. A pedestrian hit is recorded for 2 s, then replayed from the hit camera until Continue.
/// </summary>
public class PTSInputManager : MonoBehaviour {
    public Camera MainCamera;
    /// <summary>
    /// Only the first camera is switched on for a replay, but every one is switched off on
    /// continue.
    /// </summary>
    public Camera[] HitCameras;
    public Transform[] CameraPositions;  // the driving views
    public bool[] FirstPersonCameras;  // per view: seen from inside
    public GameObject[] FirstPersonObjects = new GameObject[0];  // shown in first-person views only

    protected BusGameManager _bgm;
    protected Transform _transf;
    protected Rigidbody _rbody;
    protected SSNotification _notification;
    protected PlayerInput _input;
    protected Drivetrain drivetrain;
    protected List<Wheel> _allWheels;
    protected TrafficWaypoint _currentWaypoint;
    /// <summary>
    /// These are the recorders of the current hit. They are stopped when the replay starts and
    /// cleared on continue.
    /// </summary>
    protected List<SceneRecorder> _recorders = new List<SceneRecorder>();
    protected GameObject _replayGUI;
    /// <summary>
    /// _replay zeroes input from the end of recording until continue. _recording blocks further
    /// hits from the hit until continue.
    /// </summary>
    protected bool _replay;
    protected bool _recording;
    protected int _score;
    protected Vector3 _prevPos;
    protected float steerInput;

    /// <summary>
    /// The index into both CameraPositions and FirstPersonCameras.
    /// </summary>
    int _camera;
    NPCMovement _hitNpc;

    public int Score {
        get { return _score; }
    }

    void Awake() {
        // The game manager must be a BusGameManager, because its Notification and ReplayGUI are
        // read below.
        _bgm = GameManager.Instance() as BusGameManager;
        _transf = transform;
        _rbody = GetComponent<Rigidbody>();
        drivetrain = GetComponent<Drivetrain>();
        Axles axles = GetComponent<Axles>();
        // Without Axles the wheel list is empty.
        _allWheels = new List<Wheel>(axles != null ? axles.allWheels : new Wheel[0]);
        _notification = _bgm.Notification;
        _replayGUI = _bgm.ReplayGUI;
    }

    protected virtual void Start() { }

    protected virtual void Update() { }

    protected virtual void FixedUpdate() {
        float throttle, brake, steer, handbrake, clutch;
        bool startEngine;
        int gear;
        GetInput(out throttle, out brake, out steer, out handbrake, out clutch, out startEngine, out gear);
        steerInput = steer;
        drivetrain.throttle = throttle;
        // The larger of the two pedals wins: brake 0.3 with handbrake 1 gives 1. Steering is only
        // stored in steerInput, and the drivetrain gets throttle and brake.
        drivetrain.brake = System.Math.Max(brake, handbrake);
        // The engine is started only on request, and only while rpm is below minRPM.
        if (startEngine && drivetrain.rpm < drivetrain.minRPM) drivetrain.StartEngine();
    }

    /// <summary>The player input's pedals and steering; nothing while a replay runs.</summary>
    protected virtual void GetInput(out float throttleInput, out float brakeInput, out float steerInput, out float handbrakeInput, out float clutchInput, out bool startEngineInput, out int targetGear) {
        clutchInput = 0f;
        startEngineInput = false;
        targetGear = 0;
        // Before Initialize _input is null, so the vehicle gets no input.
        if (_replay || _input == null) {
            throttleInput = brakeInput = steerInput = handbrakeInput = 0f;
            return;
        }
        _input.GetInput(out throttleInput, out brakeInput, out steerInput, out handbrakeInput);
    }

    /// <summary>The gearbox is the drivetrain's own here; it has no gears to choose.</summary>
    public virtual void Initialize(VehicleProperties vp, PlayerInput input, int cam, int gearbox) {
        _input = input;
        input.Initialize();
        input.Show(true);
        // A saved view wraps around: cam 5 with 3 positions gives view 2.
        _camera = CameraPositions.Length > 0 ? cam % CameraPositions.Length : 0;
        ApplyCamera();
    }

    public virtual void OnBusTrigger(Collider col) {
        NPCMovement npc = col.GetComponentInParent<NPCMovement>();
        // Only the person's own HitTrigger counts, and only while it is enabled and no earlier hit
        // is still recording. The person's other colliders are ignored.
        if (npc != null && npc.HitTrigger == col && col.enabled && !_recording) PedestrianHit(npc);
    }

    /// <summary>A waypoint that follows the current one becomes current; the first one always does.</summary>
    protected bool CheckValidWaypoint(TrafficWaypoint wp) {
        if (wp == null || wp == _currentWaypoint) return false;
        // With current A whose Destinations are {B, C}, D is rejected and B becomes current.
        if (_currentWaypoint != null && System.Array.IndexOf(_currentWaypoint.Destinations, wp) < 0) return false;
        _currentWaypoint = wp;
        return true;
    }

    protected void UpdateScore(int change) {
        _score += change;
    }

    public virtual int ChangeCamera() {
        if (CameraPositions.Length == 0) return 0;
        // With 3 views the index cycles 0, 1, 2, 0. The choice is saved in Local.DriveCam.
        _camera = (_camera + 1) % CameraPositions.Length;
        _bgm.Local.DriveCam = _camera;
        ApplyCamera();
        return _camera;
    }

    public virtual int GetMaxCameras() {
        return CameraPositions.Length;
    }

    public virtual int GetActiveCamera() {
        return _camera;
    }

    void ApplyCamera() {
        if (CameraPositions.Length == 0) return;
        // Parenting the camera to the view makes it move with the vehicle.
        MainCamera.transform.parent = CameraPositions[_camera];
        MainCamera.transform.localPosition = Vector3.zero;
        MainCamera.transform.localRotation = Quaternion.identity;
        ActivateFirstPersonObjects(IsFirstPersonCamera());
    }

    protected bool IsFirstPersonCamera() {
        // A view with no flag in the array counts as outside.
        return FirstPersonCameras != null && _camera < FirstPersonCameras.Length && FirstPersonCameras[_camera];
    }

    protected void ActivateFirstPersonObjects(bool active) {
        foreach (GameObject o in FirstPersonObjects) o.SetActive(active);
    }

    /// <summary>The pedestrian falls and is recorded; the vehicle stops where it is.</summary>
    protected virtual void PedestrianHit(NPCMovement npc) {
        _hitNpc = npc;
        _recording = true;
        // A kinematic body stops physics from moving the vehicle during the hit. Turning off the
        // trigger stops the same person from being hit again.
        _rbody.isKinematic = true;
        npc.HitTrigger.enabled = false;
        RagdollHelper helper = npc.GetComponent<RagdollHelper>();
        if (helper) helper.Ragdolled = true;
        SceneRecorder rec = npc.GetComponent<SceneRecorder>();
        rec.enabled = true;
        rec.Record(0f);
        _recorders.Add(rec);
        // After 2 s the recording ends and the replay starts.
        vp_Timer.In(2f, OnHitRecordFinished);
    }

    protected virtual void OnHitRecordFinished() {
        _replay = true;
        foreach (SceneRecorder rec in _recorders) rec.Stop();
        MainCamera.gameObject.SetActive(false);
        HitCameras[0].gameObject.SetActive(true);
        foreach (UIToggle t in _bgm.ReplayCameras) t.gameObject.SetActive(false);
        _replayGUI.SetActive(true);
        // Clearing first leaves the continue button with one handler, not one for each hit.
        _bgm.ReplayContinue.onClick.Clear();
        _bgm.ReplayContinue.onClick.Add(new EventDelegate(OnHitContinue));
    }

    /// <summary>Back to driving, from rest.</summary>
    protected virtual void OnHitContinue() {
        foreach (Camera c in HitCameras) c.gameObject.SetActive(false);
        MainCamera.gameObject.SetActive(true);
        _replayGUI.SetActive(false);
        foreach (SceneRecorder rec in _recorders) rec.ShowTime(float.MaxValue);  // where the person lies
        _recorders.Clear();
        _recording = false;
        _replay = false;
        // The velocities are zeroed after physics comes back, so the vehicle starts again from
        // rest.
        _rbody.isKinematic = false;
        _rbody.velocity = Vector3.zero;
        _rbody.angularVelocity = Vector3.zero;
    }

    /// <summary>The hit pedestrian is taken away.</summary>
    protected void PedestrianHitDone() {
        // Does nothing when no hit person is being held.
        if (_hitNpc == null) return;
        RagdollHelper helper = _hitNpc.GetComponent<RagdollHelper>();
        // The ragdoll is turned off and the trigger turned back on before the person is hidden, so
        // the person can be hit again when reused.
        if (helper) helper.Ragdolled = false;
        _hitNpc.HitTrigger.enabled = true;
        _hitNpc.gameObject.SetActive(false);
        _hitNpc = null;
    }
}
