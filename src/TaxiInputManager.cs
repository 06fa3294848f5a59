/*
 * Runs taxi gameplay on top of the bus input manager, driven by IWManager route events.
 * PrepareGameplay subscribes to those events and, in a mission, builds a route. OnIWNextTarget and
 * OnIWTargetReached then prepare each TaxiStopArea: a pickup stop while the taxi is empty, a
 * drop-off stop otherwise. PerformDoorsAction toggles between driving and parked-with-doors-open.
 * Opening scores the stop and sends the passenger in or out. Closing waits until the client NPC is
 * Safe, then advances the route and counts pickups and knocked-out clients against the mission's
 * MaxStops. _targetNPC, _taxiDestination, _iwIdx and _iwMax are shared across these handlers.
 */
using System.Collections.Generic;
using UnityEngine;

public class TaxiInputManager : BusInputManager {
    public GameObject PassengerPrefab;
    public GameObject DestinationPrefab;
    public NPCMovementTarget TaxiEntryTarget;
    public NPCMovementTarget TaxiExitTarget;
    public bool Cabrio;

    /// <summary>
    /// The client at the current pickup stop; it stays set through the ride and its Safe flag gates
    /// door closing and the passenger-moving sound.
    /// </summary>
    GameObject _targetNPC;
    GameObject[] _npcSpawns;
    /// <summary>
    /// Spawn point of the stop being approached; door opening measures distance to it, and
    /// FindNextLeaveTarget only works while it is set.
    /// </summary>
    Transform _taxiDestination;
    /// <summary>
    /// Leave target chosen on drop-off; reaching it removes the passenger in FindNextLeaveTarget.
    /// </summary>
    NPCMovementTarget _exitDestination;
    MissionData _mission;
    /// <summary>
    /// Pickups plus knocked-out clients are compared with the mission's MaxStops to decide
    /// completion.
    /// </summary>
    int _pickupCount;
    int _deadCount;
    /// <summary>
    /// Set by PedestrianHit when the client is hit, consumed by OnHitContinue.
    /// </summary>
    bool _hitTarget;
    TaxiStopArea _iwPickupTaxiStop;
    /// <summary>
    /// _iwIdx is the next route index to target; _iwMax is the route length reported on the last
    /// arrival.
    /// </summary>
    int _iwIdx;
    int _iwMax;

    protected override void Start() {
        base.Start();

        _mission = _bgm.Local.ActiveMission;

        // True for a taxi mission or for play without a mission.
        if((_mission != null && _mission.Mode == GameMode.eTaxi) || _mission == null) {
            if(_iw == null) {
                _npcSpawns = GameObject.FindGameObjectsWithTag("NPCSpawnLocation");
                Debug.Log("Spawns: " + _npcSpawns.Length);
            }
        }
    }

    protected override void FixedUpdate() {
        base.FixedUpdate();
    }

    protected override void Update() {
        base.Update();

        // While parked with doors open at a stop, the passenger-moving sound plays until the
        // client reports Safe.
        if(_rbody.isKinematic && !_replay && _inStation) {
            bool safe = _targetNPC.GetComponent<NPCTaxiMovement>().Safe;
            if(!safe) {
                GameMenuHelper.Instance.PassengerMoving.Play();
            }
            else {
                GameMenuHelper.Instance.PassengerMoving.Stop();
            }
        }
    }

    void OnIWPathUpdated(object arg) {
        IWManager.IWRouteData path = arg as IWManager.IWRouteData;
        if(path != null) {
            // Remaining cells exclude the current one: a 10-cell path at index 3 gives 6 cells.
            SetTravelingDistance(path.path.Count - path.pathidx - 1);
        }
    }

    void SetTravelingDistance(int cells) {
        GameMenuHelper helper = GameMenuHelper.Instance;

        // Each cell counts as 108 m, so 6 cells reads "648m"; a negative count hides the label
        // instead.
        if(cells >= 0) {
            helper.RouteDistance.text = (cells * 108) + "m";
            var t = helper.RouteDistance.GetComponent<TweenScale>();
            if(t != null) {
                t.ResetToBeginning();
                t.PlayForward();
            }
        }

        helper.RouteDistance.gameObject.SetActive(cells >= 0);

    }

    protected override void PerformDoorsAction(object arg) {
        if(_targetNPC == null)
            return;

        // A non-kinematic body means the taxi is driving with doors shut; opening makes it
        // kinematic, so the next call takes the closing branch.
        if(!GetComponent<Rigidbody>().isKinematic) {

            if(drivetrain.velo > 0.25f) {
                _notification.CancelActiveMessage(true);
                _notification.Add("You are going too fast!", true);
                return;
            }

            // Open Doors
            float distance = (_transf.position - _taxiDestination.position).magnitude;
            if(distance <= 6.0f) {
                _inStation = true;
                // Inside the 6 m check this is just 6 minus the distance, so stopping at the
                // passenger gives the full 3, and 1.5 m away gives Lerp(0, 3, 0.75) = 2.25, cast
                // to 2 points.
                float tscore = distance > 6.0f ? (distance - 6.0f) : (6.0f - distance);
                UpdateScore((int)Mathf.Lerp(0.0f, 3.0f, tscore / 6.0f));

                TaxiStopArea tsa = _taxiDestination.GetComponentInParent<TaxiStopArea>();
                if(tsa != null)
                    tsa.Reset();

                DoorsAnimator.SetBool("OpenDoors", true);
                if(_doorsCallback != null) {
                    _doorsCallback(true);
                }
                if(IsFirstPersonCamera()) {
                    ActivateFirstPersonObjects(false);
                }

                GetComponent<Rigidbody>().isKinematic = true;

                // An empty taxi means this stop is a pickup.
                if(_passengers.Count == 0) {
                    // Picking up a passengar
                    NPCMovement npc = _targetNPC.GetComponent<NPCMovement>();
                    npc.StopWave();

                    NPCMovementTarget closest = null;
                    float distanceClosest = float.MaxValue;

                    // The entry target is picked by the squared distance from the client plus the
                    // summed squared segment lengths of the target's chain from DistanceToEnter.
                    foreach(NPCMovementTarget t in FinalTargets) {
                        float dist = (t.transform.position - _targetNPC.transform.position).sqrMagnitude;
                        dist += DistanceToEnter(t);
                        if(dist < distanceClosest) {
                            distanceClosest = dist;
                            closest = t;
                        }
                    }

                    // The client's hit trigger is off while boarding and is turned back on when
                    // the doors close after its drop-off.
                    npc.HitTrigger.enabled = false;
                    npc.SetTarget(closest);

                    (npc as NPCTaxiMovement).Safe = false;
                    // Pickup and drop-off each award 8 points plus the level's bonus.
                    UpdateScore(8 + _level.BonusXP);

                    _bgm.Stats.TaxiPassengers++;
                    _pickupCount++;
                }
                else {
                    // Let passenger off
                    NPCMovement passenger = _passengers[0];
                    NPCMovementTarget closest = null;
                    float distanceClosest = float.MaxValue;
                    // Drop-off candidates are the children of the first LeaveTargets transform.
                    // ChangeParent is cleared on every candidate and then set only on the chosen
                    // one.
                    List<NPCMovementTarget> leavetargets = new List<NPCMovementTarget>();
                    for(int i = 0; i < LeaveTargets[0].childCount; i++)
                        leavetargets.Add(LeaveTargets[0].GetChild(i).GetComponent<NPCMovementTarget>());

                    foreach(NPCMovementTarget t in leavetargets) {
                        t.ChangeParent = false;
                        float dist = (t.transform.position - _taxiDestination.position).sqrMagnitude;
                        if(dist < distanceClosest) {
                            distanceClosest = dist;
                            closest = t;
                        }
                    }

                    // Stored for FindNextLeaveTarget, which releases the passenger once it reaches
                    // this target.
                    _exitDestination = closest;
                    closest.ChangeParent = true;
                    (passenger as NPCTaxiMovement).StartSitCarAnimation(false);
                    (passenger as NPCTaxiMovement).Safe = false;
                    passenger.GetComponent<NPCCharacterLookAt>().LookAtTarget = null;

                    // The passenger leaves through TaxiExitTarget, then steps through
                    // TaxiLeaveTarget nodes via FindNextLeaveTarget.
                    passenger.SetTarget(TaxiExitTarget);

                    UpdateScore(8 + _level.BonusXP);
                }

                // Move camera out of the taxi
                FromCameraPos.position = MainCamera.transform.position;
                FromCameraPos.rotation = MainCamera.transform.rotation;

                TweenTransform tween = MainCamera.GetComponent<TweenTransform>();
                tween.onFinished.Clear();
                tween.from = FromCameraPos;
                tween.to = ToCameraPos;
                tween.PlayForward();

                _activateMainCamera = MainCamera.enabled;
                MainCamera.enabled = false;
            }
            else {
                _notification.Add("You are too far!", true);
            }
        }
        else if(GetComponent<Rigidbody>().isKinematic) {
            // Close Doors

            bool safe = _targetNPC.GetComponent<NPCTaxiMovement>().Safe;

            // Doors stay open until the client is Safe; FindNextLeaveTarget sets this on drop-off.
            if(safe) {
                // With a passenger aboard after pickup, the destination is cleared and the next
                // route entry is targeted, so the IW events supply the drop-off stop.
                if(_passengers.Count > 0) {
                    _taxiDestination = null;
                    if(_iwIdx < _iwMax) {
                        _iw.SetRouteTarget(_iwIdx);
                    }
                }
                else {
                    _targetNPC.GetComponent<NPCMovement>().HitTrigger.enabled = true;

                    if(_mission != null) {
                        // The mission ends once pickups plus knocked-out clients reach MaxStops.
                        // It passes true unless ReachFinish is off and a client was knocked out.
                        if(_pickupCount + _deadCount == _mission.MaxStops) {
                            _bgm.OnMissionCompleted(!_mission.ReachFinish ? (_deadCount == 0) : true);
                        }
                        else {
                            _iwPickupTaxiStop.Reset();
                            _targetNPC = null;
                            if(_iwIdx < _iwMax) {
                                _iw.SetRouteTarget(_iwIdx);
                            }

                            // Remaining stops: MaxStops 5 with 2 pickups and 1 knocked out gives
                            // "2 more".
                            int n = _mission.MaxStops - (_pickupCount + _deadCount);

                            _notification.Add(n + " more " + ((n == 1) ? "passanger" : "passangers") + " to serve", true);
                        }
                    }
                    else {
                        _iwPickupTaxiStop.Reset();
                        _targetNPC = null;
                    }
                }

                TweenTransform t = MainCamera.GetComponent<TweenTransform>();
                // The main camera is re-enabled only after the reverse tween finishes, and only if
                // it was enabled before the doors opened.
                t.SetOnFinished(() => {
                    if(_activateMainCamera) {
                        MainCamera.enabled = true;
                    }
                });


                t.PlayReverse();

                DoorsAnimator.SetBool("OpenDoors", false);
                if(_doorsCallback != null) {
                    _doorsCallback(false);
                }
                if(IsFirstPersonCamera()) {
                    ActivateFirstPersonObjects(true);
                }
                GetComponent<Rigidbody>().isKinematic = false;
                _notification.Add("Doors are closed, you can start driving!", true);
                _inStation = false;
            }
            else {
                _notification.CancelActiveMessage(true);
                _notification.Add("Please wait! Passengers are still moving!", true);
            }
        }
    }

    /// <summary>
    /// Follows the first NextTargets link until a target has none, summing squared segment lengths.
    /// </summary>
    float DistanceToEnter(NPCMovementTarget t) {
        float distance = 0;

        while(t.NextTargets.Length > 0) {
            distance += (t.NextTargets[0].transform.position - t.transform.position).sqrMagnitude;
            t = t.NextTargets[0];
        }

        return distance;
    }

    void RestoreMainCamera() {
        if(_activateMainCamera) {
            MainCamera.enabled = true;
        }
    }

    protected override void PrepareGameplay() {
        _iw = IWManager.Instance;

        if(_iw) {

            _iw.OnTargetReached += OnIWTargetReached;
            _iw.OnNextTarget += OnIWNextTarget;
            _iw.OnPathUpdated += OnIWPathUpdated;

            if(_bgm.Local.ActiveMission != null) {
                // Two route entries per mission stop, one for the pickup and one for the drop-off.
                _iw.BuildRoute(_bgm.Local.ActiveMission.MaxStops * 2, IWDestinationType.IWDestination2, 2);
            }

            _iw.SetRouteTarget(0);
        }
    }

    void OnIWTargetReached(object arg) {
        // The event argument is an array of destination, route data, index and route length.
        object[] call = arg as object[];
        IWDestination dest = call[0] as IWDestination;
        IWManager.IWRouteData path = call[1] as IWManager.IWRouteData;
        int pathidx = (int)call[2];
        int pathlen = (int)call[3];
        _iwMax = pathlen;

        Debug.Log("OnIWTargetReached: " + pathidx + ", " + (pathlen - 1));

        TaxiStopArea tsa = dest.Asset.GetComponent<TaxiStopArea>();
        if(tsa) {
            // Empty taxi: the stop spawns a waving client that watches the taxi, and the client
            // becomes the only new passenger and _targetNPC. Otherwise the stop is prepared as a
            // drop-off.
            if(_passengers.Count == 0) {
                _iwPickupTaxiStop = tsa;
                tsa.Initialize(true);
                tsa.Passenger.GetComponent<NPCMovement>().Wave = true;
                tsa.Passenger.GetComponent<NPCCharacterLookAt>().LookAtTarget = _transf;
                _newpassengers.Clear();
                _newpassengers.Add(tsa.Passenger.GetComponent<NPCMovement>());
                _targetNPC = tsa.Passenger;
                _taxiDestination = tsa.SpawnPoint;
            }
            else {
                tsa.Initialize(false);
                _taxiDestination = tsa.SpawnPoint;
            }
        }

        // The following index becomes the next target; on the last entry the route is cleared
        // instead. For example, pathidx 5 of length 6 clears it.
        if(pathidx + 1 < pathlen) {
            _iwIdx = pathidx + 1;
        }
        else {
            _iw.ClearRoute();
        }
    }

    void OnIWNextTarget(object arg) {
        object[] call = arg as object[];
        IWDestination dest = call[0] as IWDestination;
        IWManager.IWRouteData path = call[1] as IWManager.IWRouteData;
        int pathidx = (int)call[2];
        int pathlen = (int)call[3];

        // Prepares the upcoming stop early without setting _targetNPC or _iwPickupTaxiStop.
        // TaxiStopArea.Initialize ignores repeat calls, so the later arrival call does not
        // respawn.
        TaxiStopArea tsa = dest.Asset.GetComponent<TaxiStopArea>();
        if(tsa) {
            if(_passengers.Count == 0) {
                tsa.Initialize(true);
                tsa.Passenger.GetComponent<NPCMovement>().Wave = true;
                tsa.Passenger.GetComponent<NPCCharacterLookAt>().LookAtTarget = _transf;
                _taxiDestination = tsa.SpawnPoint;
            }
            else {
                tsa.Initialize(false);
                _taxiDestination = tsa.SpawnPoint;
            }
        }
    }

    Transform GetNextStopPoint() {
        Transform point;
        while(true) {
            point = _npcSpawns[Random.Range(0, _npcSpawns.Length)].transform;
            _nextStop = point.parent.GetComponent<TrafficWaypoint>();
            _path.Clear();
            FindPath(_currentWaypoint, _nextStop);
            if(_path.Count > 5)
                break;
        }

        return point;
    }

    public override void ActivateNextTarget() {

        if(_npcSpawns == null)
            return;

        if(_iw) {
            return;
        }
    }

    /// <summary>
    /// Only the first passenger is guided, and only while a stop destination is set. At the exit
    /// target it is removed, marked Safe and sent to the stop's spawn-point target.
    /// </summary>
    public NPCMovementTarget FindNextLeaveTarget(TaxiLeaveTarget current, NPCMovement npc) {

        if(_passengers[0] == npc && _taxiDestination != null) {

            if(current == _exitDestination) {
                RemovePassenger(npc);
                (npc as NPCTaxiMovement).Safe = true;
                return _taxiDestination.GetComponent<NPCMovementTarget>();
            }
            else {
                // After reversing, element 1 is taken as the next step; a path with fewer than two
                // entries yields null.
                List<NPCMovementTarget> path = _FindPathToFinal(current, _exitDestination);
                path.Reverse();
                if(path.Count > 1) {
                    return path[1];
                }
            }
        }
        return null;
    }

    protected override Vector3 CalculatePassengerForce(Vector3 fdir, float avg, float acc, NPCMovement npc) {

        // No push while accelerating.
        if(acc > 0.0f)
            return Vector3.zero;

        // The push happens above an average of 450, or otherwise on a 1-in-3 roll, since
        // Random.Range(0, 3) returns 0, 1 or 2. Its length is Lerp(2, 4, avg / 1000). Above 1000
        // it gains lift: 0.2 for a closed car, or Lerp(1.5, 2, avg / 3000) for a cabrio. For avg
        // 2000 in a cabrio that is length 4 and lift 1.5 + 0.5 × 0.667 ≈ 1.83.
        if(avg > 450 || Random.Range(0, 3) == 1) {
            Vector3 fvec = fdir.normalized * Mathf.Lerp(2.0f, 4.0f, avg / 1000.0f);
            fvec.y = fvec.y + (avg > 1000.0f ? (!Cabrio ? 0.2f : Mathf.Lerp(1.5f, 2.0f, avg / 3000.0f)) : 0.0f);
            return fvec;
        }

        return Vector3.zero;
    }

    protected override void PedestrianHit(NPCMovement npc) {
        base.PedestrianHit(npc);

        // Hitting the current client counts toward MaxStops as a lost stop.
        if(npc.gameObject == _targetNPC) {
            NPCTaxiMovement nc = npc.GetComponent<NPCTaxiMovement>();
            nc.StopWave();
            _notification.Add("You knocked out your client", true);
            _deadCount++;
            _hitTarget = true;
        }
    }

    protected override void OnHitContinue() {
        base.OnHitContinue();

        if(_targetNPC != null) {
            PedestrianHitDone();
        }

        if(_mission != null) {
            if(_hitTarget) {
                _hitTarget = false;
                if(_pickupCount + _deadCount == _mission.MaxStops) {
                    _bgm.OnMissionCompleted(!_mission.ReachFinish ? (_deadCount == 0) : true);
                }
                else {
                    // _iwIdx moves one past the index set on arrival, so the route skips the entry
                    // that would have followed this pickup.
                    if(_iwIdx + 1 < _iwMax) {
                        _iwIdx++;
                        _iw.SetRouteTarget(_iwIdx);
                    }
                    _targetNPC = null;
                    _iwPickupTaxiStop.Reset();

                    int n = _mission.MaxStops - (_pickupCount + _deadCount);

                    _notification.Add(n + " more " + ((n == 1) ? "passanger" : "passangers") + " to serve", true);
                }
            }
        }
        else if(_hitTarget) {
            _hitTarget = false;
            if(_iwIdx + 1 < _iwMax) {
                _iwIdx++;
                _iw.SetRouteTarget(_iwIdx);
            }
            _targetNPC = null;
            _iwPickupTaxiStop.Reset();
        }
    }
}
