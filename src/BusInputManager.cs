/*
 * Drives a player-controlled bus on top of PTSInputManager: doors, passengers boarding and leaving
 * at stops, injuries to riders from harsh acceleration or turning, and guidance to the next stop.
 * Initialize binds the input callbacks and fills _doorsAnim, whose index is the door number used
 * everywhere, and Start then picks a mode. With a route from _bgm, OnBusTrigger and
 * ActivateNextTarget walk the stops with breadth-first paths and direction arrows; otherwise
 * IWManager events set the stop in _busRouteData. Each FixedUpdate runs the force check that can
 * freeze the bus into a ragdoll replay, then UpdatePassengerLogic. _inStation, BusStop and the
 * passenger lists tie arrival, door handling and departure together.
 */
using System;
using UnityEngine;
using System.Collections.Generic;


public class BusInputManager : PTSInputManager
{
    /// <summary>
    /// Limit for the scaled average acceleration plus side force computed in FixedUpdate. Reaching
    /// it for over 0.1 s, or exceeding 1.5 times it at once, can injure the passengers on board.
    /// </summary>
    public float _dangerForce = 300f;
    public float DangerForce { get { return _dangerForce; } set { _dangerForce = value; } }

    /// <summary>
    /// Node of the breadth-first search in _FindPath. The parent link lets the found path be
    /// rebuilt backwards from the end waypoint to the start.
    /// </summary>
    public class PathFinderData
    {
        public PathFinderData parent;
        public TrafficWaypoint wp;

        public PathFinderData(PathFinderData p, TrafficWaypoint w)
        {
            parent = p;
            wp = w;
        }
    }

    protected Quaternion _prevRot = Quaternion.identity;
    protected float _prevVelocity = 0f;
    /// <summary>
    /// Ring buffer of the last 20 per-step accelerations, written at _accIdx modulo its length. It
    /// starts as 20 zeros, so a single spike is diluted to a twentieth in the average.
    /// </summary>
    protected List<float> _accList = new List<float>(new float[20]);
    protected int _accIdx = 0;
    /// <summary>
    /// Side force computed from the turn rate in the previous physics step. The next FixedUpdate
    /// adds it to the average and pushes it sideways into the force direction before recomputing
    /// it.
    /// </summary>
    protected float _sideForce = 0f;

    /// <summary>
    /// In route mode, _nextStop is the waypoint being driven to. _nextIntersection is the first
    /// branching waypoint ahead on _path, and a direction arrow is shown for it.
    /// </summary>
    protected TrafficWaypoint _nextStop;
    protected TrafficWaypoint _nextIntersection;
    protected List<TrafficWaypoint> _path;

    protected List<BusRouteData> _route;
    public List<BusRouteData> Route { get { return _route; } }

    /// <summary>
    /// Stop that the bus last departed from. The BusStop setter refuses it, so driving out through
    /// the same trigger does not arm it again. The IW handlers set it to null when a new
    /// destination is chosen.
    /// </summary>
    protected BusStopTriggerArea _prevBusStop;
    protected int _stopidx = 0;

    public Transform[] StopCameras;
    protected int _stopcam = 0;

    /// <summary>
    /// Wraps to camera 0 when the value reaches the number of stop cameras, so 3 with three cameras
    /// becomes 0.
    /// </summary>
    public int StationCam { get { return _stopcam; } set { _stopcam = value; if (_stopcam >= StopCameras.Length) { _stopcam = 0; } } }

    protected BusRouteData _busRouteData;
    protected GameObject _targetInstance;
    public GameObject[] DirectionPrefabs;

    protected GameObject _finishInstance;
    public GameObject FinishPrefab;

    protected BusStopTriggerArea _busstop = null;
    /// <summary>
    /// The setter filters incoming stops rather than storing them directly. It never stores null,
    /// so only UpdatePassengerLogic clears _busstop, on departure. A stop is accepted only if it is
    /// the trigger in _busRouteData, was not the last stop departed from, and faces the same way as
    /// the bus.
    /// </summary>
    public BusStopTriggerArea BusStop
    {
        get
        {
            return _busstop;
        }
        set
        {
            // While the bus is kinematic, which holds during a stop, the replay or a lowered
            // suspension, a null coming from trigger exits returns here before anything else is
            // checked.
            if (value == null && _rbody.isKinematic)
            {
                return;
            }

            if (value != null && _busRouteData != null && _busRouteData.BusStopTrigger == value)
            {
                if (_prevBusStop == value)
                {
                    return;
                }

                // Rejects a stop approached from the wrong side. A bus driving the opposite way
                // has an angle near 180 degrees and is ignored, while a slight skew of 20 degrees
                // still counts.
                if (Vector3.Angle(_transf.forward, value.transform.forward) < 70.0f)
                {
                    _notification.Add("公共汽车站到了，请停车，停车时打开车门！", false);
                    _busstop = value;
                }
            }

        }
    }

    public NPCMovementTarget[] BusDoorAreas;
    public NPCMovementTarget[] FinalTargets;
    public Transform[] LeaveTargets;
    public Transform[] ExtraLeaveTargets;

    public Collider InteriorCollider;
    public Collider InteriorCollider2;
    public Collider InteriorCollider3;
    public Collider EntryCollider;
    public Collider EntryCollider2;
    public Collider EntryCollider3;
    public Camera[] ReplayCameras;

    public Animator DoorsAnimator;
    public Animator[] AdditionalDoors;

    public Transform ToCameraPos;
    public Transform FromCameraPos;

    protected float _overForceStartTime = 0;
    protected vp_Timer _recordTimer = null;
    protected vp_Timer _spawnDirTimer = null;

    public string[] BodyParts;
    public float LiftForce;
    public Light[] InteriorLights;
    public AudioSource DoorsAudio;
    public AudioSource HornAudio;
    public GameObject MiddleSection;
    public GameObject RearSection;
    public bool LoweringSuspension = false;
    public AudioSource RequestStop;

    protected GameObject _confirmDialog = null;
    protected bool _started = false;
    protected bool _confirmed = false;

    protected List<NPCMovement> _passengers = new List<NPCMovement>();
    protected Dictionary<NPCMovement, NPCMovementTarget> _npc2seat = new Dictionary<NPCMovement, NPCMovementTarget>();

    protected List<NPCMovement> _newpassengers = new List<NPCMovement>();
    protected List<NPCMovement> _leavingpassengers = new List<NPCMovement>();
    protected int _roundPassengers = 0;
    protected List<BusStopTriggerArea> _visitedBusStops = new List<BusStopTriggerArea>();

    public int MaxConcurrentPassengers = -1;
    public int MaxConcurrentLeavers = -1;

    protected float _lastPassengerHitTime = 0f;

    protected float _updatePassengerTime = 0f;
    protected bool _stopEffectActive;
    protected float _busstopWarningTime = 0;
    protected bool _doorsOpenedDriving = false;
    protected bool _inStation = false;

    private float _engfrictionfactor = 0.25f;
    private bool _starting = false;
    private bool _startstop = false;

    protected Transform _roadSection = null;
    protected SSTools.CallbackArg _doorsCallback;
    protected IWManager _iw = null;

    float[] _suspensionValues = null;
    protected bool _activateMainCamera;

    protected List<vp_Timer> _jointTimers = new List<vp_Timer>();
    BusStopTriggerArea _busStopRequest = null;

    protected List<Animator> _doorsAnim = new List<Animator>();
    /// <summary>
    /// Sets the animator flag that both other door methods read back as the door state. Door -1
    /// sets every animator, and an index outside _doorsAnim is ignored without any error.
    /// </summary>
    protected virtual void ActivateDoorsAnimation(bool open, int door = -1)
    {
        // open = true to open doors
        if (door == -1)
        {
            foreach (var a in _doorsAnim)
            {
                a.SetBool("OpenDoors", open);
            }
        }
        else if (door >= 0 && _doorsAnim.Count > door)
        {
            _doorsAnim[door].SetBool("OpenDoors", open);
        }
    }

    /// <summary>
    /// Toggles doors in response to the Space key or the bound input callback; arg is a boxed int.
    /// For -1 the current state counts as open if any door is open, so pressing it closes all doors
    /// then. The new state is the opposite of open.
    /// </summary>
    protected virtual void PerformDoorsAction(object arg)
    {
        if (_replay)
        {
            return;
        }

        if (_doorsAnim.Count == 0)
        {
            return;
        }
        bool open = false;
        int d = (int)arg;
        if (d == -1)
        {
            foreach (Animator a in _doorsAnim)
            {
                 open = a.GetBool("OpenDoors");
                if (open)
                {
                    break;
                }
            }
        }
        else if (_doorsAnim.Count > d && d >= 0)
        {
            open = _doorsAnim[d].GetBool("OpenDoors");
        }
        else
        {
            Debug.LogError("Invalid door index " + d);
        }
        
        // At a stop, doors cannot be closed while passengers are still walking or the camera tween
        // is running. A notification is shown instead and the doors stay open.
        if (_inStation)
        {
            if (open && !IsSafeToCloseDoors())
            {
                _notification.CancelActiveMessage(true);
                _notification.Add("请等一下！乘客还未就绪！", false);
                return;
            }
        }

        // When only one door opens, boarders heading to any door may be redirected to door d with
        // decreasing odds the farther that door is. For example, within 1.5 times the distance to
        // their door the chance is 1/2, within 2 times it is 1/3, and within 2.5 times it is 1/4.
        // Door -1 skips this because of the d >= 0 check.
        if (!open && _inStation && BusDoorAreas.Length > d && d >= 0)
        {
            // Only boarders whose last target is one of the door areas take part. Anyone already
            // routed further inside keeps their target.
            List<NPCMovement> rearrangepass = new List<NPCMovement>();
            foreach (NPCMovement npc in _newpassengers)
            {
                foreach (var door in BusDoorAreas)
                {
                    if (npc.LastTarget == door)
                    {
                        rearrangepass.Add(npc);
                    }
                }
            }
            NPCMovementTarget doorTarget = BusDoorAreas[d];
            foreach (NPCMovement npc in rearrangepass)
            {
                // Compares the distance to the newly opened door with the distance to the
                // passenger's current door. For example, at 4 m from their door and 5 m from door
                // d, the first test (5 < 6) gives a one-in-two redirect.
                float lastTargetDist = (npc.Transf.position - npc.LastTarget.transform.position).magnitude;
                float distance = ( npc.Transf.position - doorTarget.transform.position).magnitude;
                if (distance < lastTargetDist * 1.5f && UnityEngine.Random.Range(0, 2) == 0)
                {
                    npc.SetTarget(doorTarget);
                }
                else if (distance < lastTargetDist * 2.0f && UnityEngine.Random.Range(0, 3) == 0)
                {
                    npc.SetTarget(doorTarget);
                }
                else if (distance < lastTargetDist * 2.5f && UnityEngine.Random.Range(0, 4) == 0)
                {
                    npc.SetTarget(doorTarget);
                }
            }
        }

        if (DoorsAudio != null && !DoorsAudio.isPlaying)
        {
            DoorsAudio.PlayDelayed(0.1f);
        }
        
        // Opening the doors at a standstill clears the flag that lets the bus depart without
        // pressing the throttle.
        if (!open && drivetrain.velo < 0.25f)
        {
            _doorsOpenedDriving = false;
        }

        // The callback and the input state receive the new state, where true means open.
        if (_doorsCallback != null)
        {
            _doorsCallback(!open);
        }

        ActivateDoorsAnimation(!open, d);
        _input.SetDoorsState(!open, d);

        {
            // Runs after the animator flags have changed, so CalculateLeaveTargets sees the new
            // door states. Each leaver still parented to the bus gets a one-in-two chance to
            // retarget to the nearest exit among the doors that are open now.
            List<NPCMovementTarget> entryTargets = new List<NPCMovementTarget>();
            {
                List<Transform> exitDoors = new List<Transform>();
                CalculateLeaveTargets(exitDoors, entryTargets);
                foreach (var npc in _leavingpassengers)
                {
                    NPCMovementTarget t = FindClosestLeaveTarget(npc, entryTargets.ToArray(), exitDoors.ToArray());

                    if (t != null && t != npc.LastTarget && (UnityEngine.Random.Range(0, 2) == 1))
                    {
                        if (SSTools.IsParentTransform(npc.Transf, _transf))
                        {
                            npc.SetTarget(t);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// For each door that is open and also has a BusDoorAreas entry, the door area goes into
    /// entryTargets. The door's LeaveTargets transform, plus its ExtraLeaveTargets entry when
    /// present, goes into exitDoors. Both lists are appended to and not cleared here, so callers
    /// pass new lists.
    /// </summary>
    void CalculateLeaveTargets(List<Transform> exitDoors, List<NPCMovementTarget> entryTargets)
    {
        for (int i = 0; i < _doorsAnim.Count; i++)
        {
            if (i >= BusDoorAreas.Length)
            {
                break;
            }

            var animator = _doorsAnim[i];
            if (animator.GetBool("OpenDoors"))
            {
                entryTargets.Add(BusDoorAreas[i]);
                var door = LeaveTargets[i];
                exitDoors.Add(door);
                if (ExtraLeaveTargets != null && i < ExtraLeaveTargets.Length)
                {
                    door = ExtraLeaveTargets[i];
                    if (door != null)
                    {
                        exitDoors.Add(door);
                    }
                }
            }
        }
    }

    /// <summary>
    /// State machine run from FixedUpdate, at most once every 0.5 s. Outside a stop, it tests
    /// whether open doors near BusStop should start a boarding round. During a stop, it tests
    /// whether everyone is settled so the bus can depart.
    /// </summary>
    void UpdatePassengerLogic()
    {
        if (_replay)
        {
            return;
        }

        if (_updatePassengerTime > Time.time)
        {
            return;
        }
        // The next check time is set before the early returns below, so the half-second throttle
        // holds even when nothing happens.
        _updatePassengerTime = Time.time + 0.5f;

        if (_doorsAnim.Count == 0)
        {
            return;
        }

        if (BusStop== null)
        {
            return;
        }

        bool open = false;
        for (int i = 0; i < _doorsAnim.Count; i++)
        {
            if (i >= BusDoorAreas.Length)
            {
                break;
            }

            Animator animator = _doorsAnim[i];

            // A door counts as open only when its flag is set and its animator is not in a
            // transition on layer 0.
            if (animator.GetBool("OpenDoors") && !animator.IsInTransition(0))
            {
                open = true;
                break;
            }
        }

        if (!_inStation)
        {
            if (!open)
            {
                return;
            }

            // Opening the doors above 0.25 never starts a stop. It sets _doorsOpenedDriving, which
            // later lets departure skip the throttle condition.
            if (drivetrain.velo > 0.25f)
            {
                _doorsOpenedDriving = true;

                return;
            }
            // Distance is measured from the centre-of-mass transform when one is set, otherwise
            // from the bus itself. It is compared squared against 10 m, so 100.
            var pos = GetComponent<CarDynamics>().centerOfMass;
            if (pos== null)
            {
                pos = _transf;
            }
            float dist = (pos.position - BusStop.transform.position).sqrMagnitude;
            if (dist > 10f*10f)
            {
                if (drivetrain.velo < 0.25f && _busstopWarningTime < Time.time)
                {
                    _busstopWarningTime = Time.time + 1f;
                    _notification.Add("你太过分了!", false);
                }
                return;
            }

            _inStation = true;

            List<NPCMovementTarget> entryTargets = new List<NPCMovementTarget>();
            List<Transform> exitDoors = new List<Transform>();
            CalculateLeaveTargets(exitDoors, entryTargets);

            // The bonus peaks when the bus origin is 6 m from the stop. For example, 6 m gives
            // diffb 0 and 3 points, and 9 m gives diffb 3 and Lerp 1.5, cast to 1. At 12 m or
            // more, or right on the stop, the result is 0 because Lerp clamps its t to 1.
            float distb = (_transf.position - BusStop.transform.position).magnitude;
            float diffb = (distb > 6) ? distb - 6 : 6 - distb;

            UpdateScore((int) Mathf.Lerp(3, 0, diffb / 6));

            if (IsFirstPersonCamera())
            {
                ActivateFirstPersonObjects(false);
            }

            // Free seats are FinalTargets minus the riders, capped by MaxConcurrentPassengers when
            // that is not negative. For example, 30 seats with 22 aboard and a cap of 5 gives 5.
            int count = FinalTargets.Length - _passengers.Count;
            if (MaxConcurrentPassengers >= 0 && MaxConcurrentPassengers < count)
            {
                count = MaxConcurrentPassengers;
            }

            foreach (NPCMovementTarget a in entryTargets)
            {
                a.Reset();
            }

            // The lists may have been filled early by an IW handler. If those boarders are not
            // children of this stop, both lists are discarded so they are refilled for this stop.
            if (_newpassengers.Count > 0 && _newpassengers[0].Transf.parent != BusStop.transform)
            {
                _newpassengers.Clear();
                _leavingpassengers.Clear();
            }

            if (_newpassengers.Count == 0)
            {
                // Boarders are chosen first, because ActivateLeaveBus uses their count to size how
                // many riders may leave.
                _newpassengers = BusStop.Enter(_newpassengers, count);
                _leavingpassengers = ActivateLeaveBus(BusStop, _leavingpassengers, _newpassengers.Count);
            }

            _roundPassengers += _newpassengers.Count;

            _busStopRequest = null;
            foreach (NPCMovement a in _newpassengers)
            {
                // entryTargets is not empty here, because open needs an open door with a
                // BusDoorAreas entry and CalculateLeaveTargets adds the same door. Boarders move
                // to layer 21 with their hit trigger off until departure.
                a.SetTarget(entryTargets[UnityEngine.Random.Range(0, entryTargets.Count)]);
                a.gameObject.layer = 21;
                a.HitTrigger.enabled = false;
            }
            _bgm.Stats.BusPassengers += _newpassengers.Count;

            {
                var menu = GameMenuHelper.Instance;

                menu.RequestStop.SetActive(false);
                BusStop.StopEffect.SetActive(false);

                if (EntryCollider)
                {
                    EntryCollider.enabled = false;
                }

                if (EntryCollider2)
                {
                    EntryCollider2.enabled = false;
                }

                if (EntryCollider3)
                {
                    EntryCollider3.enabled = false;
                }

                // Leavers get off their seat: hand IK cleared, sitting flag off, character
                // controller on so that IsSafeToCloseDoors sees them moving, and ragdoll colliders
                // refreshed.
                for (int i = 0; i < _leavingpassengers.Count; i++)
                {
                    var npc = _leavingpassengers[i];

                    npc.SetTarget(FindClosestLeaveTarget(npc, entryTargets.ToArray(), exitDoors.ToArray()));
                    npc.LeftHandIK = null;
                    npc.RightHandIK = null;

                    npc.SetAnimatorVariable("Sit", false);
                    var col = npc.GetComponent<CharacterController>();
                    if (col)
                    {
                        col.enabled = true;
                    }

                    var helper = npc.GetComponent<RagdollHelper>();
                    if (helper)
                    {
                        helper.UpdateColliders();
                    }
                }

                // When anyone moves, the main camera tweens from its current pose to the chosen
                // stop camera. The bus goes kinematic, at once or after LowerSuspension finishes.
                // The prior MainCamera.enabled is kept so the reverse tween can restore it.
                if (_leavingpassengers.Count > 0 || _newpassengers.Count > 0)
                {
                    string txt = string.Empty;
                    if (_newpassengers.Count > 0)
                    {
                        if (_newpassengers.Count == 1)
                        {
                            txt += _newpassengers.Count + " 乘客进入";
                        }
                        else
                        {
                            txt += _newpassengers.Count + " 乘客进入";
                        }
                    }
                    if (_leavingpassengers.Count > 0)
                    {
                        if (txt.Length > 0)
                        {
                            txt += ", ";
                        }
                        if (_leavingpassengers.Count == 1)
                        {
                            txt += _leavingpassengers.Count + " 乘客离开";
                        }
                        else
                        {
                            txt += _leavingpassengers.Count + " 乘客离开";
                        }
                    }
                    _notification.Add(txt, false);
                    FromCameraPos.position = MainCamera.transform.position;
                    FromCameraPos.rotation = MainCamera.transform.rotation;
                    TweenTransform tw = MainCamera.GetComponent<TweenTransform>();
                    tw.onFinished.Clear();
                    if (LoweringSuspension)
                    {
                        tw.AddOnFinished(() =>
                        {
                            StartCoroutine(LowerSuspension());
                        });
                    }
                    else
                    {
                        // Making the bus and its sections kinematic holds it in place and also
                        // makes the BusStop setter ignore null from trigger exits.
                        _rbody.isKinematic = true;
                        if (RearSection != null)
                        {
                            RearSection.GetComponent<Rigidbody>().isKinematic = true;
                        }
                        if (MiddleSection != null)
                        {
                            MiddleSection.GetComponent<Rigidbody>().isKinematic = true;
                        }
                    }
                    tw.from = FromCameraPos;
                    tw.to = StopCameras[_stopcam];
                    tw.PlayForward();
                    _activateMainCamera = MainCamera.enabled;
                    MainCamera.enabled = false;
                    if (IWClimate.Instance.Night)
                    {
                        foreach (Light a in InteriorLights)
                        {
                            a.enabled = true;
                        }
                    }

                }
                else
                {
                    // _inStation stays true even with nobody moving, so the next check goes into
                    // the departure branch.
                    _notification.Add("没有人想进出!", false);
                }

                _bgm.UpdateUICamera();
            }
        }
        else
        {
            // Departure branch: the PassengerMoving sound plays while anyone is still walking or
            // the camera is tweening.
            bool safe = IsSafeToCloseDoors();
            if (!safe)
            {
                GameMenuHelper.Instance.PassengerMoving.Play();
            }
            else
            {
                GameMenuHelper.Instance.PassengerMoving.Stop();
            }

            if (safe)
            {
                // After doors opened at a standstill, departure waits while any door is open and
                // settled until the throttle reaches 0.5. Closed or mid-animation doors, or doors
                // opened while driving, let the bus leave at the next check.
                if (!_doorsOpenedDriving)
                {
                    if (open)
                    {
                        if (drivetrain.throttle < 0.5f)
                        {
                            return;
                        }
                    }
                }

                if (IsFirstPersonCamera())
                {
                    ActivateFirstPersonObjects(true);
                }

                _inStation = false;

                TweenTransform tw = MainCamera.GetComponent<TweenTransform>();
                tw.onFinished.Clear();
                if (LoweringSuspension)
                {
                    StartCoroutine(RestoreSuspension());
                }
                else
                {
                    _rbody.isKinematic = false;
                    if (RearSection != null)
                    {
                        RearSection.GetComponent<Rigidbody>().isKinematic = false;
                    }
                    if (MiddleSection != null)
                    {
                        MiddleSection.GetComponent<Rigidbody>().isKinematic = false;
                    }
                    tw.SetOnFinished(() =>
                    {
                        if (_activateMainCamera)
                        {
                            MainCamera.enabled = true;
                        }
                    });
                    tw.PlayReverse();
                }

                // _prevBusStop is set so the stop's trigger is not accepted again. _busstop is
                // cleared directly because the setter cannot store null.
                _visitedBusStops.Add(BusStop);
                _prevBusStop = BusStop;

                _busstop = null;

                _newpassengers.Clear();
                // Leavers get layer 10 and their hit trigger back, undoing the boarding settings.
                foreach (var npc in _leavingpassengers)
                {
                    npc.gameObject.layer= 10;
                    npc.HitTrigger.enabled = true;
                }
                if (EntryCollider)
                {
                    EntryCollider.enabled = true;
                }

                if (EntryCollider2)
                {
                    EntryCollider2.enabled = true;
                }

                if (EntryCollider3)
                {
                    EntryCollider3.enabled = true;
                }
                _leavingpassengers.Clear();

                _notification.Add("你可以开始开车了!", false);

                if (IWClimate.Instance.Night)
                {
                    foreach (Light a in InteriorLights)
                    {
                        a.enabled = false;
                    }
                }

                {
                    // Leaving a custom stop inside a terminal resets its arrows and lights the
                    // exit turn arrow for the stop's side.
                    IWCustomStop cs = _prevBusStop.GetComponent<IWCustomStop>();
                    if (cs != null)
                    {
                        IWBusTerminal t = cs.GetComponentInParent<IWBusTerminal>();
                        if (t != null)
                        {
                            t.ResetDirectionArrows();
                            if (cs.OppositeSide)
                            {
                                t.ExitTurnLeft.SetActive(true);
                            }
                            else
                            {
                                t.ExitTurnRight.SetActive(true);
                            }
                        }
                    }
                }

                _bgm.UpdateUICamera();
            }
            else if (drivetrain.throttle > 0.5f)
            {
                if (_leavingpassengers.Count > 0 || _newpassengers.Count > 0)
                {
                    if (_busstopWarningTime < Time.time)
                    {
                        _busstopWarningTime = Time.time + 2f;
                        _notification.CancelActiveMessage(true);
                        _notification.Add("请等一下！乘客还在移动！", false);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Keeps the original suspension rates on first use, so RestoreSuspension can use them later.
    /// Each frame lowers every rate by 75% of its original per second, so all wheels reach 0
    /// together after about 1.33 s. For example, 40000 drops by 30000 a second. Only then is the
    /// bus made kinematic.
    /// </summary>
    System.Collections.IEnumerator LowerSuspension()
    {
        if (_suspensionValues == null)
        {
            _suspensionValues = new float[_allWheels.Count];
            for (int i = 0; i < _suspensionValues.Length; i++)
            {
                _suspensionValues[i] = _allWheels[i].suspensionRate;
            }
        }

        bool done = false;
        while (!done)
        {
            for (int i = 0; i < _suspensionValues.Length; i++)
            {
                _allWheels[i].suspensionRate -= _suspensionValues[i] * Time.deltaTime * 0.75f;
                if (_allWheels[i].suspensionRate < 0)
                {
                    _allWheels[i].suspensionRate = 0;
                    done = true;
                }
            }

            if (!done)
            {
                yield return null;
            }
        }

        // The bus is made kinematic only after the lowering, so the body settles while physics
        // still runs.
        _rbody.isKinematic = true;
        if (RearSection != null)
        {
            RearSection.GetComponent<Rigidbody>().isKinematic = true;
        }
        if (MiddleSection != null)
        {
            MiddleSection.GetComponent<Rigidbody>().isKinematic = true;
        }
    }

    /// <summary>
    /// Physics is turned back on first, then each rate climbs at the same 75% per second until a
    /// wheel reaches its original value. After a 0.25 s pause the camera tweens back. If the
    /// suspension was never lowered, it only runs the reverse tween.
    /// </summary>
    System.Collections.IEnumerator RestoreSuspension()
    {
        var tw = MainCamera.GetComponent<TweenTransform>();

        tw.onFinished.Clear();

        _rbody.isKinematic = false;
        if (RearSection != null)
        {
            RearSection.GetComponent<Rigidbody>().isKinematic = false;
        }
        if (MiddleSection != null)
        {
            MiddleSection.GetComponent<Rigidbody>().isKinematic = false;
        }

        if (_suspensionValues == null)
        {
            tw.SetOnFinished(() =>
            {
                if (_activateMainCamera)
                {
                    MainCamera.enabled = true;
                }
            });
            tw.PlayReverse();
            yield break;
        }

        bool done = false;
        while (!done)
        {
            for (int i = 0; i < _suspensionValues.Length; i++)
            {
                _allWheels[i].suspensionRate += _suspensionValues[i] * Time.deltaTime * 0.75f;
                if (_allWheels[i].suspensionRate >= _suspensionValues[i])
                {
                    _allWheels[i].suspensionRate = _suspensionValues[i];
                    done = true;
                }
            }

            if (!done)
            {
                yield return null;
            }
        }

        yield return new WaitForSeconds(0.25f);

        tw.SetOnFinished(() =>
        {
            if (_activateMainCamera)
            {
                MainCamera.enabled = true;
            }
        });
        tw.PlayReverse();
    }

    /// <summary>
    /// False while any rider or boarder has an enabled CharacterController, any leaver is still a
    /// direct child of the bus, or the stop camera tween is still running. The lists are checked in
    /// that order and the first failure ends the check.
    /// </summary>
    bool IsSafeToCloseDoors()
    {
        bool safetoclose = true;

        foreach (NPCMovement npc in _passengers)
        {
            CharacterController cc = npc.GetComponent<CharacterController>();
            if (cc.enabled)
            {
                safetoclose = false;
                break;
            }
        }

        if (safetoclose)
        {
            foreach (NPCMovement npc in _newpassengers)
            {
                CharacterController cc = npc.GetComponent<CharacterController>();
                if (cc.enabled)
                {
                    safetoclose = false;
                    break;
                }
            }
        }

        if (safetoclose)
        {
            foreach (NPCMovement npc in _leavingpassengers)
            {
                if (npc.transform.parent == _transf)
                {
                    safetoclose = false;
                    break;
                }
            }
        }

        if (safetoclose)
        {
            var tw = MainCamera.GetComponent<TweenTransform>();
            safetoclose = !tw.enabled;
        }

        return safetoclose;
    }

    /// <summary>
    /// Wheels of the rear and middle sections join _allWheels, so suspension lowering covers every
    /// axle.
    /// </summary>
    protected override void Start()
    {
        base.Start();
        _level = _bgm.GameData.GetVehicle(_bgm.Local.VehicleID).GetActiveLevel().LevelData;
        if (RearSection)
        {
            Axles axles = RearSection.GetComponent<Axles>();
            _allWheels.AddRange(axles.allWheels);
        }

        if (MiddleSection)
        {
            Axles axles = MiddleSection.GetComponent<Axles>();
            _allWheels.AddRange(axles.allWheels);
        }

        _prevPos = _transf.position;

        _path = new List<TrafficWaypoint>();

        _stopidx = 0;

        if (RequestStop)
        {
            RequestStop.volume *= _bgm.Local.SoundFxVolume;
        }

        PrepareGameplay();
    }

    /// <summary>
    /// A route from _bgm selects the route mode handled in OnBusTrigger, and _iw stays null.
    /// Without a route, IWManager destinations drive the stops. In free drive only cell changes are
    /// followed instead of route targets.
    /// </summary>
    protected virtual void PrepareGameplay()
    {
        _route = _bgm.GetRoute();
        if (_route == null || _route.Count == 0)
        {
            _iw = IWManager.Instance;
            if (_iw != null)
            {
                _iw.OnTargetReached += OnIWTargetReached;
                _iw.OnNextTarget += OnIWNextTarget;
                if (_bgm.GetGameMode() == GameMode.eFreedrive)
                {
                    _iw.OnTargetReached -= OnIWTargetReached;
                    _iw.OnNextTarget -= OnIWNextTarget;
                    _iw.OnCellChanged += OnIWCellChanged;
                }
            }
        }
    }

    /// <summary>
    /// arg is an object array whose first item is the upcoming destination. While driving, its stop
    /// is prepared early and boarders and leavers are chosen, ringing the request-stop sound if
    /// someone wants off. Only one request is pending at a time; UpdatePassengerLogic sets it back
    /// to null on arrival.
    /// </summary>
    void OnIWNextTarget(object arg)
    {

        object[] o = arg as object[];
        IWDestination dest = o[0] as IWDestination;
        IWPlayer iplr = IWPlayer.Instance;
        if (iplr != null && iplr.Cell != null)
        {
            BusStopTriggerArea trigger = dest.Asset.GetComponentInChildren<BusStopTriggerArea>();
            if (trigger != null && trigger.Reset)
            {
                trigger.Initialize(_bgm.Passengers);
                trigger.StopEffect.SetActive(true);
                if (_busStopRequest == null)
                {
                    _busStopRequest = trigger;
                    int count = FinalTargets.Length - _passengers.Count;
                    if (MaxConcurrentPassengers >= 0 && MaxConcurrentPassengers < count)
                    {
                        count = MaxConcurrentPassengers;
                    }
                    _newpassengers = trigger.Enter(_newpassengers, count);
                    _leavingpassengers = ActivateLeaveBus(trigger, _leavingpassengers, _newpassengers.Count);

                    if (_leavingpassengers.Count > 0 && RequestStop)
                    {
                        RequestStop.Play();
                        var menu = GameMenuHelper.Instance;
                        menu.RequestStop.SetActive(_leavingpassengers.Count > 0);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Free-drive handler; arg holds the cell and the entry waypoint. The first stop in the cell
    /// that the waypoint reaches within two branchings becomes the target in _busRouteData. Stops
    /// in adjacent cells entered from the matching side get their effect shown.
    /// </summary>
    void OnIWCellChanged(object arg)
    {
        object[] o = arg as object[];
        IWCell cell = o[0] as IWCell;
        TrafficWaypoint wp = o[1] as TrafficWaypoint;

        if (cell.EnableDestinations)
        {
            foreach (IWDestination dest in cell.Destinations)
            {
                
                if (dest.Type == IWDestinationType.IWDestination1  && dest.Asset != null && IsWaypointsConnected(wp, dest.Waypoint, 2))
                {
                    BusStopTriggerArea trigger = dest.Asset.GetComponentInChildren<BusStopTriggerArea>();
                    _prevBusStop = null;
                    if (trigger != null && trigger.Reset)
                    {
                        trigger.Initialize(_bgm.Passengers);
                        trigger.StopEffect.SetActive(true);
                        if (_busRouteData == null)
                        {
                            _busRouteData = new BusRouteData(dest.Waypoint, trigger, null);
                        }
                        else
                        {
                            _busRouteData.BusStopTrigger = trigger;
                            _busRouteData.BusStopWaypoint = dest.Waypoint;
                        }
                    }
                    else if (_busRouteData == null)
                    {
                        _busRouteData = new BusRouteData(dest.Waypoint, trigger, null);
                    }
                    else
                    {
                        _busRouteData.BusStopTrigger = trigger;
                        _busRouteData.BusStopWaypoint = dest.Waypoint;
                    }

                    break;
                }
            }
        }

        // adjacent cells
        {
            var lst = _iw.GetAdjacentCells(cell, wp);
            foreach (IWManager.IWPathData c in lst)
            {
                if (c.cd.cell == null)
                {
                    continue;
                }

                var ic = c.cd.cell;
                if (ic.EnableDestinations)
                {
                    foreach (IWDestination dest in ic.Destinations)
                    {
                        if (dest.Type == IWDestinationType.IWDestination1 && dest.Asset != null && c.entry == dest.AccessFrom)
                        {
                            BusStopTriggerArea trigger = dest.Asset.GetComponentInChildren<BusStopTriggerArea>();
                            if (trigger != null && trigger.Reset)
                            {
                                trigger.Initialize(_bgm.Passengers);
                                trigger.StopEffect.SetActive(true);
                            }
                            break;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// arg holds the reached destination at index 0, its route index at 2 and the route length at
    /// 3. The stop's trigger becomes the target in _busRouteData, and passengers are chosen once
    /// per trigger. Then it either moves to the next target or ends the route.
    /// </summary>
    void OnIWTargetReached(object arg)
    {
        object[] o = arg as object[];
        IWDestination dest = o[0] as IWDestination;
        int current = (int)o[2];
        int lastlimit = (int)o[3];

        Debug.Log("OnIWTargetReached: "+current+", "+lastlimit);

        BusStopTriggerArea trigger = dest.Asset.GetComponentInChildren<BusStopTriggerArea>();
        _prevBusStop = null;
        if (trigger != null)
        {
            if (trigger.Reset)
            {
                trigger.Initialize(_bgm.Passengers);
            }
            trigger.StopEffect.SetActive(true);

            var custom = dest.Asset as IWCustomStop;
            if (custom != null)
            {
                var bt = dest.Asset.GetComponentInParent<IWBusTerminal>();
                if (bt != null)
                {
                    if (custom.OppositeSide)
                    {
                        bt.EnterTurnLeft.SetActive(true);
                    }
                    else
                    {
                        bt.EnterTurnRight.SetActive(true);
                    }
                }
            }
            if (_busRouteData == null)
            {
                _busRouteData = new BusRouteData(dest.Waypoint, trigger, null);
            }
            else
            {
                _busRouteData.BusStopTrigger = trigger;
                _busRouteData.BusStopWaypoint = dest.Waypoint;
            }

            if (_busStopRequest != trigger)
            {
                _busStopRequest = trigger;
                int count = FinalTargets.Length - _passengers.Count;
                if (MaxConcurrentPassengers >= 0 && MaxConcurrentPassengers < count)
                {
                    count = MaxConcurrentPassengers;
                }
                _newpassengers = trigger.Enter(_newpassengers, count);
                _leavingpassengers = ActivateLeaveBus(trigger, _leavingpassengers, _newpassengers.Count);

                if (_leavingpassengers.Count > 0 && RequestStop)
                {
                    RequestStop.Play();
                    var menu = GameMenuHelper.Instance;
                    menu.RequestStop.SetActive(_leavingpassengers.Count > 0);
                }
            }
        }


        // For example, with lastlimit 4, target 2 leads to target 3. Reaching target 3 ends the
        // route, with the end two waypoints past the last stop.
        if (current + 1 < lastlimit)
        {
            _iw.SetRouteTarget(current + 1);
        }
        else
        {
            _iw.ClearRoute();
            _bgm.EndRoute = GetNextWaypoint(dest.Waypoint, 2);
            _nextStop = _bgm.EndRoute;
            // An existing finish marker is destroyed; otherwise a new one is placed at the end
            // waypoint.
            if (_finishInstance)
            {
                DestroyImmediate(_finishInstance);
            }
            else
            {
                _finishInstance = Instantiate<GameObject>(FinishPrefab, _bgm.EndRoute.Transf.position, _bgm.EndRoute.Transf.rotation);
            }
         }
     }

    /// <summary>
    /// Follows the first destination of each waypoint up to steps times and stops early at a
    /// waypoint with no destinations.
    /// </summary>
    TrafficWaypoint GetNextWaypoint(TrafficWaypoint wp, int steps)
    {
        while(steps > 0)
        {
            if (wp.Destinations != null && wp.Destinations.Length > 0)
            {
                wp = wp.Destinations[0];
                --steps;
            }
            else
            {
                break;
            }
        }
        return wp;
    }

    /// <summary>
    /// Frames with Escape or Backspace pressed return before base.Update runs. Space toggles all
    /// doors except during a replay.
    /// </summary>
    protected override void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            return;
        }

        if (Input.GetKeyDown(KeyCode.Space) && !_replay)
        {
            PerformDoorsAction(-1);
        }
        else if (Input.GetKeyDown(KeyCode.Backspace))
        {
            return;
        }

        base.Update();
    }

    /// <summary>
    /// Start-stop handling: while starting, the start input is held until rpm reaches minRPM. While
    /// stopping, throttle is cut below 5 km/h.
    /// </summary>
    protected override void GetInput(out float throttleInput, out float brakeInput, out float steerInput, out float handbrakeInput, out float clutchInput, out bool startEngineInput, out int targetGear)
    {
        base.GetInput(out throttleInput, out brakeInput, out steerInput, out handbrakeInput, out clutchInput, out startEngineInput, out targetGear);
        if (_startstop)
        {
            if (_starting)
            {
                if (drivetrain.rpm < drivetrain.minRPM)
                {
                    startEngineInput = true;
                }
            }
            else
            {
                if (drivetrain.FakeVeloKmh < 5f)
                    throttleInput = 0f;
            }
        }
    }

    /// <summary>
    /// Rider comfort model. acc is this step's change in speed; avg is the absolute mean of the
    /// last 20 samples times 65. fdir points against the acceleration, scaled by avg and acc. For
    /// example, a steady braking of 4 m/s² gives avg 260 before the side force.
    /// </summary>
    protected override void FixedUpdate()
    {
        float velo = drivetrain.velo;

        float acc = (velo - _prevVelocity) / Time.deltaTime;
        _accList[_accIdx % _accList.Count] = acc;
        _accIdx++;

        float avg = 0;
        foreach (float c in _accList)
        {
            avg += c;
        }
        avg /= _accList.Count;

        avg = Mathf.Abs(avg);
        avg *= 65f;

        Vector3 fdir = _transf.TransformDirection(Vector3.forward) * avg * acc * -1;

        // The side force added here and below is the one computed in the previous step.
        avg += _sideForce;

        Quaternion q = _transf.localRotation;

        // The change in rotation is multiplied by 4, and only above 2 degrees counts as a turn.
        // Steering right pushes the riders left, and the reverse. The new side force simplifies to
        // 140 times the speed times sin(angle). For example, 10 m/s at 3 degrees gives about 73.
        float angle = Quaternion.Angle(q, _prevRot);
        angle *= 4;

        if (angle > 2.0f)
        {
            if (steerInput > 0)
            {
                fdir += _transf.TransformDirection(Vector3.left) * _sideForce;
            }
            else
            {
                fdir += _transf.TransformDirection(Vector3.right) * _sideForce;
            }

            float r = _prevVelocity / (2.0f * Mathf.Sin(angle * Mathf.Deg2Rad));
            _sideForce = (_prevVelocity * _prevVelocity) / r * 70f;
        }
        else
        {
            _sideForce = 0;
        }

        _prevRot = _transf.localRotation;


        // A step change above 125 triggers at once; reaching the danger force needs 0.1 s, or 1.5
        // times the limit, to trigger. Nothing happens without riders or while recording, and the
        // start time resets whenever a condition fails.
        float va = Mathf.Abs(acc);
        if (va > 125 || avg >= _dangerForce)
        {
            if (_passengers.Count > 0 && !_recording)
            {
                if (_overForceStartTime == 0)
                {
                    _overForceStartTime = Time.time;
                }
                if (Time.time - _overForceStartTime > 0.1f || avg > _dangerForce*1.5f || va > 125)
                {
                    if (!_rbody.isKinematic)
                    {
                        // A passenger counts as hit when their force has a squared size above 0.1.
                        // For each hit the score drops by one and the crash count rises. The bus
                        // freezes, every rider starts recording, hit riders ragdoll with their
                        // force on one body part, and the replay opens after 2 s.
                        int hitcount = 0;
                        _jointTimers.Clear();
                        List<AccidentData> forces = new List<AccidentData>();
                        foreach (NPCMovement npc in _passengers)
                        {
                            Vector3 f = CalculatePassengerForce(fdir, avg, acc, npc);
                            if (f.sqrMagnitude > 0.1f)
                            {
                                hitcount++;
                            }
                           
                            forces.Add(new AccidentData(f, npc));
                        }

                        if (hitcount > 0)
                        {
                            _notification.Add("发生危险情况，乘客受伤了！", false);
                            UpdateScore(-1 * hitcount);
                            _bgm.Stats.CrashCount += hitcount;

                            if (InteriorCollider)
                            {
                                InteriorCollider.enabled = true;
                            }
                            if (InteriorCollider2)
                            {
                                InteriorCollider2.enabled = true;
                            }

                            if (InteriorCollider3)
                            {
                                InteriorCollider3.enabled = true;
                            }
                            _rbody.isKinematic = true;
                            if (RearSection != null)
                            {
                                RearSection.GetComponent<Rigidbody>().isKinematic = true;
                            }
                            if (MiddleSection != null)
                            {
                                MiddleSection.GetComponent<Rigidbody>().isKinematic = true;
                            }

                            _replay = true;
                            foreach (var pair in forces)
                            {
                                var rec = pair.npc.GetComponent<SceneRecorder>();
                                rec.enabled = true;
                                rec.Record(0f);
                            }

                            foreach (var pair in forces)
                            {
                                var f = pair.force;
                                if (f.sqrMagnitude > 0.1f)
                                {
                                    var helper = pair.npc.GetComponent<RagdollHelper>();
                                    NGUITools.SetLayer(helper.SkeletonRoot, 14);
                                    helper.Ragdolled = true;

                                    if (BodyParts.Length == 0)
                                    {
                                        helper.AddForce(f, "Hips");
                                    }
                                    else
                                    {
                                        helper.AddForce(f, BodyParts[UnityEngine.Random.Range(0, BodyParts.Length)]);
                                    }
                                }
                            }
                            _recordTimer = vp_Timer.In(2f, OnRecordFinished);
                        }

                        _overForceStartTime = 0;
                    }
                }
            }
            else
            {
                _overForceStartTime = 0;
            }
        }
        else
        {
            _overForceStartTime = 0;
        }

        _prevVelocity = velo;

        UpdatePassengerLogic();

        // Shows the start control while the engine is below idle; otherwise the stop control shows
        // only below 1 m/s.
        if (drivetrain.rpm < drivetrain.minRPM)
        {
            _input.ShowEngineStart(true);
        }
        else
        {
            _input.ShowEngineStop(velo < 1.0f);
        }

        base.FixedUpdate();
    }

    /// <summary>
    /// Ends the 2-second recording: pending hand-joint releases are cancelled, riders leave ragdoll
    /// with their animators off, and recorders join _recorders. The replay GUI opens, and a shown
    /// stop effect is hidden and remembered for later.
    /// </summary>
    void OnRecordFinished()
    {
        foreach (var a in _jointTimers)
        {
            if (a != null)
            {
                a.Cancel();
            }
        }
        _jointTimers.Clear();

        foreach (NPCMovement npc in _passengers)
        {
            RagdollHelper helper = npc.GetComponent<RagdollHelper>();
            NGUITools.SetLayer(helper.SkeletonRoot, 10);
            helper.Ragdolled = false;
            npc.Animator.enabled = false;

            SceneRecorder rec = npc.GetComponent<SceneRecorder>();
            rec.Stop();
            _recorders.Add(rec);
        }

        MainCamera.gameObject.SetActive(false);
        _replayGUI.SetActive(true);
        UIHelper.Instance.AddAll(_replayGUI.transform);
        PrepareReplay();

        if (BusStop && BusStop.StopEffect.activeSelf)
        {
            _stopEffectActive = true;
            BusStop.StopEffect.SetActive(false);
        }
        _bgm.ShowDriverCamera(false);
        _bgm.EnableCharacter(false, true);
    }

    /// <summary>
    /// The base force is fdir's direction scaled between 2 and 6 by avg/600, so avg 300 gives 4.
    /// Each held hand, when avg is above 350 or a coin flip succeeds, pins to the forearm and cuts
    /// the force by a quarter. Otherwise the force is zeroed.
    /// </summary>
    protected virtual Vector3 CalculatePassengerForce(Vector3 fdir, float avg, float acc, NPCMovement npc)
    {
        Vector3 f = fdir.normalized * Mathf.Lerp(2f, 6f, avg / 600f);

        if (npc.RightHandIK != null)
        {
            if (avg > 350 || UnityEngine.Random.Range(0, 2) == 1)
            {
                var hj = npc.RightHandIK.GetComponent<HingeJoint>();
                hj.connectedBody = GameManager.FindChildTransform("LoArm_R", npc.transform).GetComponent<Rigidbody>();

                f *= 0.75f;

                // The grip lets go after Lerp(3, 0.08, avg/1000) seconds, so avg 500 gives about
                // 1.54 s. Harder jolts mean shorter grips.
                _jointTimers.Add(vp_Timer.In(Mathf.Lerp(3f, 0.08f, avg / 1000f), () =>
                {
                    hj.connectedBody = null;
                }));
            }
            else
            {
                f = Vector3.zero;
            }
        }

        if (npc.LeftHandIK != null)
        {
            if (avg > 350 || UnityEngine.Random.Range(0, 2) == 1)
            {
                var hj = npc.LeftHandIK.GetComponent<HingeJoint>();
                hj.connectedBody = GameManager.FindChildTransform("LoArm_L", npc.transform).GetComponent<Rigidbody>();

                f *= 0.75f;

                _jointTimers.Add(vp_Timer.In(Mathf.Lerp(3f, 0.08f, avg / 1000f), () =>
                {
                    hj.connectedBody = null;
                }));
            }
            else
            {
                f = Vector3.zero;
            }
        }

        // Riders whose last target is not a bus seat position get no force. Seated riders get none
        // while the bus is speeding up, and a quarter less while it brakes.
        if (npc.LastTarget != null)
        {
            BusFinalTarget bfp = npc.LastTarget as BusFinalTarget;
            if (bfp)
            {
                if (avg > 350 || UnityEngine.Random.Range(0, 2) == 1)
                {
                    if (bfp.Sit)
                    {
                        if (acc > 0.0f)
                        {
                            f = Vector3.zero;
                        }
                        else
                        {
                            f *= 0.75f;
                        }
                    }
                    else
                    {
                        f *= 0.75f;
                    }
                }
                else
                {
                    f = Vector3.zero;
                }
            }
            else
            {
                f = Vector3.zero;
            }
        }

        // The lift is added last, so it also reaches riders whose force was set to zero above. It
        // grows from LiftForce to double that as avg reaches 3000.
        if (LiftForce > 0)
        {
            f.y += Mathf.Lerp(LiftForce, LiftForce * 2, avg / 3000f);
        }

        return f;
    }

    /// <summary>
    /// Only the first replay camera starts active. Toggles are wired for as many cameras as both
    /// arrays hold, and surplus toggles are hidden. The first toggle is switched on when it is off.
    /// </summary>
    private void PrepareReplay()
    {
        int j = 0;
        for(j = 0; j < ReplayCameras.Length; ++j)
        {
            ReplayCameras[j].gameObject.SetActive(j == 0);

            if (_bgm.ReplayCameras.Length <= j)
            {
                continue;
            }
            _bgm.ReplayCameras[j].gameObject.SetActive(true);

            var toggle = _bgm.ReplayCameras[j];
            toggle.onChange.Clear();
            toggle.onChange.Add(new EventDelegate(OnReplayCameraChanged));
            if (!toggle.value && j == 0)
            {
                toggle.value = true;
            }
            
        }

        for (; j < _bgm.ReplayCameras.Length; ++j)
        {
            _bgm.ReplayCameras[j].gameObject.SetActive(false);
        }

        var continueButton = _bgm.ReplayContinue;
        continueButton.onClick.Clear();
        continueButton.onClick.Add(new EventDelegate(OnReplayContinue));

        if (IsFirstPersonCamera())
        {
            ActivateFirstPersonObjects(false);
        }

        if (IWClimate.Instance.Night)
        {
            foreach (Light a in InteriorLights)
            {
                a.enabled = true;
            }
        }
    }

    /// <summary>
    /// Each toggle's Tag.IntValue is the index of the replay camera it shows or hides.
    /// </summary>
    private void OnReplayCameraChanged()
    {
        var current = UIToggle.current;
        var tag = current.GetComponent<Tag>();
        ReplayCameras[tag.IntValue].gameObject.SetActive(UIToggle.current.value);
    }

    /// <summary>
    /// Leaves the replay: colliders off, replay cameras off, hand joints released or recreated with
    /// break limits of 1000, recorders rewound to time 0, and animators back on.
    /// </summary>
    private void OnReplayContinue()
    {
        if (InteriorCollider)
        {
            InteriorCollider.enabled = false;
        }
        if (InteriorCollider2)
        {
            InteriorCollider2.enabled = false;
        }

        if (InteriorCollider3)
        {
            InteriorCollider3.enabled = false;
        }

        if (IsFirstPersonCamera())
        {
            ActivateFirstPersonObjects(true);
        }

        foreach (Camera c in ReplayCameras)
        {
            c.gameObject.SetActive(false);
        }

        MainCamera.gameObject.SetActive(true);

        foreach (NPCMovement npc in _passengers)
        {
            if (npc.RightHandIK != null)
            {
                var hj = npc.RightHandIK.GetComponent<HingeJoint>();
                if (hj)
                {
                    hj.connectedBody = null;
                }
                else
                {
                    hj = npc.RightHandIK.gameObject.AddComponent<HingeJoint>();
                    hj.breakForce = 1000f;
                    hj.breakTorque = 1000f;
                }
            }

            if (npc.LeftHandIK != null)
            {
                var hj = npc.LeftHandIK.GetComponent<HingeJoint>();
                if (hj)
                {
                    hj.connectedBody = null;
                }
                else
                {
                    hj = npc.LeftHandIK.gameObject.AddComponent<HingeJoint>();
                    hj.breakForce = 1000f;
                    hj.breakTorque = 1000f;
                }
            }

            SceneRecorder rec = npc.GetComponent<SceneRecorder>();
            rec.ShowTime(0);
            npc.Animator.enabled = true;
        }
        
        
        _recorders.Clear();
        _replayGUI.SetActive(false);
        UIHelper.Instance.RemoveAll(_replayGUI.transform);

        _rbody.isKinematic = false;
        if (RearSection != null)
        {
            RearSection.GetComponent<Rigidbody>().isKinematic = false;
        }
        if (MiddleSection!=null)
        {
            MiddleSection.GetComponent<Rigidbody>().isKinematic = false;
        }

        // Zeroing the speed, the stored velocity, the rotation and the acceleration history means
        // the first sample after the freeze reads no jolt. Without it the check could trigger
        // again at once.
        _rbody.velocity = Vector3.zero;
        _rbody.angularVelocity = Vector3.zero;
        _prevVelocity = 0;

        _prevRot = _transf.rotation;
        for (int i = 0; i < _accList.Count; i++)
        {
            _accList[i] = 0f;
        }

        _replay = false;
        if (BusStop && _stopEffectActive)
        {
            BusStop.StopEffect.SetActive(true);
            _stopEffectActive = false;
        }
        if (IWClimate.Instance.Night)
        {
            foreach (Light a in InteriorLights)
            {
                a.enabled = false;
            }
        }
        _bgm.ShowDriverCamera(true);
        _bgm.EnableCharacter(true, true);
    }

    /// <summary>
    /// Same reset of motion history after a pedestrian-hit replay, so the stop does not read as a
    /// passenger jolt.
    /// </summary>
    protected override void OnHitContinue()
    {
        base.OnHitContinue();
        _prevVelocity = 0;

        _prevRot = _transf.rotation;
        for (int i = 0; i < _accList.Count; i++)
        {
            _accList[i] = 0f;
        }

        if (BusStop && _stopEffectActive)
        {
            BusStop.StopEffect.SetActive(true);
            _stopEffectActive = false;
        }

        _bgm.ShowDriverCamera(true);

        var cs = HitCameras[0].GetComponent<CameraSmoothFollow>();
        if (cs)
        {
            cs.Target = null;
            cs.enabled = false;
        }
    }

    /// <summary>
    /// The follow camera tracks the Hips of the first recorder, so _recorders must not be empty
    /// when this runs.
    /// </summary>
    protected override void OnHitRecordFinished()
    {
        base.OnHitRecordFinished();

        _bgm.ShowDriverCamera(false);

        if (BusStop && BusStop.StopEffect.activeSelf)
        {
            _stopEffectActive = true;
            BusStop.StopEffect.SetActive(false);
        }

        var cs = HitCameras[0].GetComponent<CameraSmoothFollow>();
        if (cs)
        {
            cs.Target = SSTools.FindChildTransform("Hips", _recorders[0].transform);
            cs.enabled = true;
        }
    }

    /// <summary>
    /// The stored velocity starts from the rigidbody's speed, so the first acceleration sample
    /// after enabling is not a jump from zero.
    /// </summary>
    protected void OnEnable()
    {
        for (int i = 0; i < _accList.Count; i++)
        {
            _accList[i] = 0f;
        }
        _prevVelocity = _rbody.velocity.magnitude;
    }

    protected void OnDisable()
    {
    }

    private void OnDestroy()
    {
        if (_spawnDirTimer)
        {
            _spawnDirTimer.Cancel();
        }
    }

    protected LevelData _level;
    /// <summary>
    /// Callbacks are bound in order: doors, left signal, right signal, horn, engine. DoorsAnimator
    /// becomes door 0 and the non-null AdditionalDoors follow, giving the door indices used by
    /// every door method. A small forward velocity is set and the engine is started.
    /// </summary>
    public override void Initialize(VehicleProperties vp, PlayerInput input, int cam, int gearbox)
    {
        base.Initialize(vp, input, cam, gearbox);

        _input.BindCallbacks(new SSTools.CallbackArg(PerformDoorsAction), new SSTools.Callback(PerformDirLeftAction), new SSTools.Callback(PerformDirRightAction), new SSTools.CallbackArg(PerformHornAction), new SSTools.CallbackArg(PerformEngineStartStopAction));

        if (DoorsAnimator)
        {
            _doorsAnim.Add(DoorsAnimator);
        }

        foreach (Animator a in AdditionalDoors)
        {
            if (a)
            {
                _doorsAnim.Add(a);
            }
        }

        _input.SetDoorCount(_doorsAnim.Count);
        _rbody.velocity = _transf.forward * 0.25f;

        var helper = GetComponent<LCDHelper>();
        if (helper != null)
        {
            if (helper.Long != null && helper.Long.Length > 0)
            {
                for (int i = 0; i < helper.Long.Length; i++)
                {
                    helper.Long[i].Text = _bgm.Local.LCDLong;
                }
            }

            if (helper.Short != null && helper.Short.Length > 0)
            {
                for (int i = 0; i < helper.Short.Length; i++)
                {
                    helper.Short[i].Text = _bgm.Local.LCDShort;
                }
            }
        }

        _stopcam = vp.StationCam;

        GetComponent<Drivetrain>().StartEngine();
    }

    /// <summary>
    /// args is a boxed bool, true while the horn is held. Pressing it starts a looping sound and
    /// notifies NPCs near the horn.
    /// </summary>
    private void PerformHornAction(object args)
    {
        bool v = (bool)args;
        if (HornAudio)
        {
            if (v)
            {
                _bgm.NotifyNPCHorn(HornAudio.transform);
                HornAudio.loop = true;
                HornAudio.Play();
            }
            else
            {
                HornAudio.Stop();
            }
        }
    }

    /// <summary>
    /// With the engine below idle, a press starts it again: saved friction restored, ignition on,
    /// and GetInput holds the start input. Otherwise a press cuts ignition and sets friction to 10
    /// after saving the old value. Release restores both.
    /// </summary>
    private void PerformEngineStartStopAction(object args)
    {
        _startstop = (bool)args;
        Debug.Log(_startstop);
        if (_startstop)
        {
            if (drivetrain.rpm < drivetrain.minRPM)
            {
                _starting = true;
                drivetrain.engineFrictionFactor = _engfrictionfactor;
                drivetrain.ignition = true;
            }
            else
            {
                _starting = false;
                drivetrain.ignition = false;
                _engfrictionfactor = drivetrain.engineFrictionFactor;
                drivetrain.engineFrictionFactor = 10f;
            }
        }
        else
        {
            drivetrain.engineFrictionFactor = _engfrictionfactor;
            drivetrain.ignition = true;
        }
    }

    /// <summary>
    /// Toggles the left signal and switches the right one off; the right handler does the same on
    /// the other side.
    /// </summary>
    private void PerformDirLeftAction()
    {
        var ts = GetComponent<TurnSignals>();
        if (ts)
        {
            ts.SetDirLights(!ts.Left, false);
        }
    }

    private void PerformDirRightAction()
    {
        var ts = GetComponent<TurnSignals>();
        if (ts)
        {
            ts.SetDirLights(false, !ts.Right);
        }
    }

    /// <summary>
    /// Handles the waypoint triggers. Entering a stop-marked waypoint that directly follows the
    /// current one costs a point. The rest runs only in route mode, since _iw is set in IW mode.
    /// </summary>
    public override void OnBusTrigger(Collider col)
    {
        base.OnBusTrigger(col);

        TrafficWaypoint wp = col.GetComponent<TrafficWaypoint>();
        if (!CheckValidWaypoint(wp))
        {
            return;
        }

        if (_bgm != null)
        {
            _bgm.NotifyMovement(wp);
        }

        Transform cur = wp.transform.parent;

        if (wp.Stop)
        {
            if (IsWaypointsConnected(_currentWaypoint, wp))
            {
                _notification.Add("你必须在红灯前停下来!", true);
                UpdateScore(-1);
            }
        }

        if (_iw != null)
        {
            return;
        }

        // "free" bus mode
        if (_nextIntersection == wp)
        {
            _nextIntersection = null;
            Destroy(_targetInstance);
        }

        // The next stop is chosen when none is set or the current waypoint is the stop.
        if (_currentWaypoint == _nextStop || _nextStop == null)
        {
            ActivateNextTarget();
        }

        // On entering a new road section, the current waypoint found ahead of the pending
        // intersection in _path keeps it. Reaching the intersection first clears it. Unless the
        // waypoint was found first, _path is rebuilt by breadth-first search.
        if (_nextStop != null)
        {
            bool incurrent = false;
            if (_roadSection != cur)
            {
                _roadSection = cur;
                if (_nextIntersection != null)
                {
                    foreach (TrafficWaypoint current in _path)
                    {
                        if (current == _currentWaypoint)
                        {
                            // inside current road section, no need to reset
                            incurrent = true;
                            break;
                        }
                        else if (_nextIntersection == current)
                        {
                            _nextIntersection = null;
                            incurrent = false;
                            break;
                        }
                    }
                }

                if (!incurrent)
                {
                    if (_path != null)
                    {
                        _path.Clear();
                    }
                    FindPath(_currentWaypoint, _nextStop);
                }
            }

            // Looks after the current waypoint for the first one with several destinations. The
            // name of the waypoint after it chooses the arrow. An intersection at the end of _path
            // is recorded but gets no arrow because it has no next name.
            string name = null;
            if (_nextIntersection == null && _path != null)
            {
                for (int i = 0; i < _path.Count; i++)
                {
                    if (_path[i] == _currentWaypoint)
                    {
                        ++i;
                        for (; i < _path.Count; i++)
                        {
                            if (_path[i].Destinations.Length > 1)
                            {
                                _nextIntersection = _path[i];

                                if (i + 1 < _path.Count)
                                {
                                    name = _path[i + 1].name;
                                    break;
                                }
                            }
                        }
                        break;
                    }
                }

                if (_nextIntersection != null && name != null)
                {
                    if (_spawnDirTimer)
                    {
                        _spawnDirTimer.Cancel();
                    }
                    object[] objs = new object[] { _nextIntersection, name };
                    // The arrow appears after 1 s, replacing a pending one.
                    _spawnDirTimer = vp_Timer.In(1.0f, SpawnDirectionArrow, objs);
                }
            }
        }
    }

    /// <summary>
    /// Advances _stopidx through _route: sets the next stop, its route data and its stored path,
    /// and lights the stop effect. After the last stop it heads for EndRoute and clears _route, so
    /// later calls return at once.
    /// </summary>
    public virtual void ActivateNextTarget()
    {
        if (_route.Count == 0)
        {
            return;
        }

        _nextStop = null;
        if (_route.Count > _stopidx)
        {
            _nextStop = _route[_stopidx].BusStopWaypoint;
            _busRouteData = _route[_stopidx];
            _busRouteData.BusStopTrigger.StopEffect.SetActive(true);
            _path = _route[_stopidx].Path;
            _stopidx++;
        }
        else
        {
            UnityEngine.Debug.Log("Route Completed");
            _stopidx = 0;

            _nextStop = _bgm.EndRoute;
            if (_finishInstance)
            {
                DestroyImmediate(_finishInstance);
            }
            else
            {
                _finishInstance = Instantiate<GameObject>(FinishPrefab, _nextStop.transform.position, _nextStop.transform.rotation);
            }

            _path.Clear();
            FindPath(_currentWaypoint, _nextStop);

            _route.Clear();
        }
        
        if (_nextIntersection != null)
        {
            _nextIntersection = null;
            Destroy(_targetInstance);
        }
    }

    /// <summary>
    /// Clears the search state and starts from start; callers clear _path first. When start equals
    /// end nothing is searched and _path is unchanged.
    /// </summary>
    protected void FindPath(TrafficWaypoint start, TrafficWaypoint end)
    {
        _checked.Clear();
        _available.Clear();
        if (start == end)
        {
            return;
        }
        _available.AddLast(new PathFinderData(null, start));
        _FindPath(end);
    }

    /// <summary>
    /// Breadth-first search using _available as a queue: nodes added at the end are reached by the
    /// same loop, so the first match has the fewest hops. Waypoints are skipped once expanded, not
    /// once queued. On success parents are followed back and the list is reversed so it runs from
    /// start to end.
    /// </summary>
    private bool _FindPath(TrafficWaypoint end)
    {
        for (LinkedListNode<PathFinderData> c = _available.First; c != null; c = c.Next)
        {
            PathFinderData tmp = c.Value;
            if (tmp.wp == end)
            {
                while (tmp != null)
                {
                    _path.Add(tmp.wp);
                    tmp = tmp.parent;
                }
                _path.Reverse();

                return true;
            }

            _checked.Add(tmp.wp);
            foreach (TrafficWaypoint child in tmp.wp.Destinations)
            {
                if (_checked.Contains(child))
                {
                    continue;
                }
                _available.AddLast(new PathFinderData(tmp, child));
            }
        }
        return false;
    }

    /// <summary>
    /// Leaver count is the stop's free waiting spots plus the boarders, whose spots are freed. For
    /// example, 4 spots, 3 waiting and 2 boarding allow 3. Each rider is picked with about 60%
    /// chance, in list order, until the count or MaxConcurrentLeavers is reached. The list passed
    /// in is cleared and reused.
    /// </summary>
    List<NPCMovement> ActivateLeaveBus(BusStopTriggerArea stop, List<NPCMovement> lst, int entryPassengerCount)
    {
        lst.Clear();

        int count = stop.WaitingSpots.Length - stop.Passengers.Count + entryPassengerCount;
        foreach (NPCMovement p in _passengers)
        {
            if (count == 0)
            {
                break;
            }

            if (MaxConcurrentLeavers >= 0 && MaxConcurrentLeavers <= lst.Count)
            {
                break;
            }

            if (UnityEngine.Random.value > 0.6f)
            {
                continue;
            }
            lst.Add(p);
            --count;
        }

        return lst;
    }

    /// <summary>
    /// Chooses the entry target closest to the NPC. Then it returns the NPCMovementTarget of the
    /// nearest child of exitDoors at that index. It returns null when exits is empty.
    /// </summary>
    NPCMovementTarget FindClosestLeaveTarget(NPCMovement npc, NPCMovementTarget[] exits, Transform[] exitDoors)
    {
        Vector3 pos = npc.transform.position;
        NPCMovementTarget target = null;
        int door = -1;

        float mindist = float.MaxValue;
        for (int i = 0; i < exits.Length; i++)
        {
            float f = (exits[i].transform.position - pos).sqrMagnitude;
            if (f < mindist)
            {
                door = i;
                mindist = f;
            }
        }

        mindist = float.MaxValue;
        if (door >= 0)
        {
            for (int i = 0; i < exitDoors[door].childCount; i++)
            {
                Transform t = exitDoors[door].GetChild(i);
                float f = (t.position - pos).sqrMagnitude;
                if (f < mindist)
                {
                    target = t.GetComponent<NPCMovementTarget>();
                    mindist = f;
                }
            }
        }

        return target;
    }

    /// <summary>
    /// args holds the intersection waypoint and the name of the waypoint after it. "Left" in that
    /// name picks prefab 0, "Right" picks 1, and any other name picks 2. The arrow goes to the
    /// "DirectionsPos" child of the waypoint's grandparent.
    /// </summary>
    private void SpawnDirectionArrow(object args)
    {
        object[] obj = args as object[];

        TrafficWaypoint wp = obj[0] as TrafficWaypoint;
        string name = obj[1] as string;

        if (_targetInstance != null)
        {
            Destroy(_targetInstance);
        }

        GameObject prefab;

        if (name.IndexOf("Left") >= 0)
        {
            prefab = DirectionPrefabs[0];
        }
        else if (name.IndexOf("Right") >= 0)
        {
            prefab = DirectionPrefabs[1];
        }
        else
        {
            prefab = DirectionPrefabs[2];
        }

        var t = SSTools.FindChildTransform("DirectionsPos", wp.transform.parent.parent);
        _targetInstance = Instantiate<GameObject>(prefab, t.position, wp.transform.rotation);
    }

    /// <summary>
    /// Only an NPC picked to board this stop counts, and only once. It scores 3 plus the level
    /// bonus and leaves the stop's list.
    /// </summary>
    public void AddPassenger(NPCMovement npc)
    {
        if (!_passengers.Contains(npc))
        {
            if (_newpassengers.Contains(npc))
            {
                _passengers.Add(npc);
                UpdateScore(3 + _level.BonusXP);

                if (BusStop)
                {
                    BusStop.RemovePassenger(npc);
                }
            }
        }
    }

    /// <summary>
    /// Frees the rider's seat, scores 3 plus the level bonus and hands the NPC to the current stop.
    /// </summary>
    public void RemovePassenger(NPCMovement npc)
    {
        if (_passengers.Contains(npc))
        {
            _passengers.Remove(npc);
            _npc2seat.Remove(npc);
            UpdateScore(3 + _level.BonusXP);

            if (BusStop)
            {
                BusStop.AddPassenger(npc);
            }
        }
    }

    /// <summary>
    /// Each NPC is given a random free seat once, stored in _npc2seat. The path from busTarget to
    /// that seat is reversed so busTarget comes first, and path[1] is the next point to walk to.
    /// With all seats taken it returns null.
    /// </summary>
    public NPCMovementTarget FindPassengerTarget(BusPathFinderTarget busTarget, NPCMovement npc)
    {
        if (!_npc2seat.ContainsKey(npc))
        {
            List<NPCMovementTarget> lst = new List<NPCMovementTarget>();
            foreach (var tg in FinalTargets)
            {
                if (!_npc2seat.ContainsValue(tg))
                {
                    lst.Add(tg);
                }
            }
            if (lst.Count > 0)
            {
                _npc2seat.Add(npc, lst[UnityEngine.Random.Range(0, lst.Count)]);
            }
        }

        if (!_npc2seat.ContainsKey(npc))
        {
            return null;
        }

        NPCMovementTarget final = _npc2seat[npc];

        List<NPCMovementTarget> path = _FindPathToFinal(busTarget, final);
        path.Reverse();

        if (path.Count > 0)
        {
            return path[1];
        }

        return null;
    }

    /// <summary>
    /// Depth-first search over NextTargets; the list comes back from final to current, or null when
    /// final is unreachable. It keeps no visited set, so it ends only if the targets reachable from
    /// current form no cycle.
    /// </summary>
    protected List<NPCMovementTarget> _FindPathToFinal(NPCMovementTarget current, NPCMovementTarget final)
    {
        if (current == final)
        {
            List<NPCMovementTarget> path = new List<NPCMovementTarget>();
            path.Add(final);

            return path;
        }

        foreach (var tg in current.NextTargets)
        {
            List<NPCMovementTarget> path = _FindPathToFinal(tg, final);
            if (path != null)
            {
                path.Add(current);

                return path;
            }
        }

        return null;
    }

    public void StartBusRoute()
    {
        if (!_started)
        {
            _started = true;
        }
    }


    /// <summary>
    /// Runs only while the bus is heading to the route end. It adds 2 points, reports the round's
    /// passenger count and resets the stops. The mission succeeds when the score reaches its
    /// minimum, or when no mission is active.
    /// </summary>
    public void FinishBusRoute()
    {
        if (_nextStop != _bgm.EndRoute)
        {
            return;
        }
        UpdateScore(2);
        _notification.Add("路线完成，乘客们 " + _roundPassengers, true);

        _roundPassengers = 0;
        _visitedBusStops.Clear();
        _bgm.ResetBusStops();

        bool success = true;
        MissionData mission = _bgm.Local.ActiveMission;
        if (mission != null)
        {
            // check if score is enough for mission
            if (success && mission.MinimumScore > _score)
            {
                success = false;
            }
        }

        _bgm.OnMissionCompleted(success);
    }

    /// <summary>
    /// A pedestrian tagged with a bus stop becomes a knocked passenger of that stop and is dropped
    /// from the boarders.
    /// </summary>
    protected override void PedestrianHit(NPCMovement npc)
    {
        base.PedestrianHit(npc);

        _notification.Add("哦不，你撞到行人了！", false);
        UpdateScore(-1);

        Tag tag = npc.GetComponent<Tag>();
        if (tag != null)
        {
            BusStopTriggerArea trigger = tag.ObjectValue as BusStopTriggerArea;
            if (trigger)
            {
                trigger.RemovePassenger(npc);
                trigger.AddKnockedPassenger(npc);
                _newpassengers.Remove(npc);
            }
        }
    }

    /// <summary>
    /// Breadth-first search state, cleared by FindPath before each search.
    /// </summary>
    HashSet<TrafficWaypoint> _checked = new HashSet<TrafficWaypoint>();
    LinkedList<PathFinderData> _available = new LinkedList<PathFinderData>();

    /// <summary>
    /// At a stop, it cycles the stop cameras, so 2 of 3 wraps to 0. It snaps the main camera to the
    /// new one and retargets the tween so departure reverses from there.
    /// </summary>
    public override int ChangeCamera()
    {
        if (_inStation)
        {
            if (StopCameras == null || StopCameras.Length == 0)
            {
                return _stopcam;
            }
            _stopcam++;
            _stopcam %= StopCameras.Length;
            MainCamera.transform.position = StopCameras[_stopcam].position;
            MainCamera.transform.rotation = StopCameras[_stopcam].rotation;
            TweenTransform tw = MainCamera.GetComponent<TweenTransform>();
            tw.to = StopCameras[_stopcam];
            return _stopcam;
        }
        return base.ChangeCamera();
    }

    public override int GetMaxCameras()
    {
        if (_inStation)
        {
            return StopCameras.Length;
        }
        return base.GetMaxCameras();
    }

    public override int GetActiveCamera()
    {
        if (_inStation)
        {
            return _stopcam;
        }
        return base.GetActiveCamera();
    }

    /// <summary>
    /// True when wp2 is wp1 or one of its direct destinations. A wp1 with no destinations always
    /// gives false, even when both are the same.
    /// </summary>
    public static bool IsWaypointsConnected(TrafficWaypoint wp1, TrafficWaypoint wp2)
    {
        if (wp1 == null || wp2 == null)
        {
            return false;
        }

        if (wp1.Destinations.Length == 0)
        {
            return false;
        }

        if (wp1 == wp2)
        {
            return true;
        }

        foreach (TrafficWaypoint dest in wp1.Destinations)
        {
            if (dest == wp2)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Walks single-destination chains freely; only branch points use up depth. Depth 1 follows
    /// just a straight chain, while depth 2 allows one branching. It relies on each straight chain
    /// ending or reaching wpEnd.
    /// </summary>
    public static bool IsWaypointsConnected(TrafficWaypoint wp, TrafficWaypoint wpEnd, int depth)
    {
        if (wp == null || wpEnd == null)
        {
            return false;
        }

        if (depth == 0)
        {
            return false;
        }

        while (wp != null)
        {
            if (wp == wpEnd)
            {
                return true;
            }

            if (wp.Destinations != null && wp.Destinations.Length > 0)
            {
                if (wp.Destinations.Length > 1)
                {
                    for (int i = 0; i < wp.Destinations.Length; i++)
                    {
                        if (IsWaypointsConnected(wp.Destinations[i], wpEnd, depth - 1))
                        {
                            return true;
                        }
                    }
                    return false;
                }
                else
                {
                    wp = wp.Destinations[0];
                }
            }
            else
            {
                return false;
            }
        }
        return false;
    }
}
