/*
 * Manages one taxi stop and its marker effect and passenger. Initialize runs once until Reset or
 * OnDisable. For a pickup it spawns or reuses a random passenger prefab and grounds it with a
 * raycast. It also enables the stop's collider. The taxi's trigger entering hides the marker and
 * prompts the driver, and leaving shows the marker again. Reset hides the passenger, restores its
 * ragdoll and collider, and disables the stop collider.
 */
using UnityEngine;

public class TaxiStopArea : MonoBehaviour {
    public GameObject[] Passengers;
    public Transform SpawnPoint;
    public GameObject Effect;
    public LayerMask Ground;

    GameObject _passenger;
    bool _pickup;

    /// <summary>
    /// Guards against repeat setup, since the stop is initialized both ahead of arrival and on
    /// arrival.
    /// </summary>
    bool _initialized = false;

    void Start() {
        Effect.SetActive(false);
    }

    public GameObject Passenger => _passenger;

    public void Initialize(bool pickup) {

        if(_initialized)
            return;
        _initialized = true;

        _pickup = pickup;
        Effect.SetActive(true);

        if(pickup) {
            // The passenger is instantiated once and reused; a reused one is taken out of ragdoll.
            if(_passenger == null) {
                _passenger = GameObject.Instantiate(
                        Passengers[Random.Range(0, Passengers.Length)],
                        Vector3.zero,
                        Quaternion.identity);
            }
            else {
                RagdollHelper rh = _passenger.GetComponent<RagdollHelper>();
                if(rh.Ragdolled) {
                    rh.Ragdolled = false;
                }
            }
            _passenger.SetActive(true);
            _passenger.GetComponent<NPCTaxiMovement>().Initialize();
            _passenger.transform.parent = transform;

            // Place passenger on garage navmesh:
            Vector3 origPos = SpawnPoint.position;
            SpawnPoint.Translate(Vector3.up);
            Vector3 pos = SpawnPoint.position;
            SpawnPoint.position = origPos;

            RaycastHit hit;
            if(Physics.Raycast(pos, Vector3.down, out hit, 2.0f, Ground.value)) {
                _passenger.transform.position = hit.point;
                _passenger.transform.Translate(Vector3.up * 0.05f);
            }
            else {
                _passenger.transform.localPosition = SpawnPoint.localPosition;
            }

            _passenger.transform.rotation = SpawnPoint.rotation;
        }

        GetComponent<Collider>().enabled = true;
    }

    public void Reset() {
        _initialized = false;
        Effect.SetActive(false);
        if(_passenger != null) {
            // Reparenting brings back a passenger that moved with the taxi.
            _passenger.transform.parent = transform;

            // Normalize Ragdoll:
            RagdollHelper rh = _passenger.GetComponent<RagdollHelper>();
            NGUITools.SetLayer(rh.SkeletonRoot, (int)Layer.NPCIgnoreRaycast);
            if(_passenger.GetComponent<Collider>())
                _passenger.GetComponent<Collider>().enabled = true;
            if(rh.Ragdolled)
                rh.Ragdolled = false;

            _passenger.SetActive(false);

            NPCTaxiMovement mov = _passenger.GetComponent<NPCTaxiMovement>();
            if(mov) {
                mov.SetTarget(null);
            }
        }

        // With the collider off, no trigger messages fire until the next Initialize.
        GetComponent<Collider>().enabled = false;
    }

    void OnTriggerEnter(Collider other) {
        BusTrigger bt = other.GetComponent<BusTrigger>();
        if(bt != null) {
            Effect.SetActive(false);

            if(_passenger && _passenger.activeSelf) {
                _passenger.GetComponent<NPCMovement>().StopWave();
            }

            (GameManager.Instance() as BusGameManager).Notification.Add("Destination reached, open door!", true);
        }
    }

    void OnTriggerExit(Collider other) {
        BusTrigger bt = other.GetComponent<BusTrigger>();
        if(bt != null) {
            // A pickup stop shows the marker again only while its passenger is still parented here
            // and not boarded; a drop-off stop always shows it.
            if(_pickup) {
                if(_passenger != null && _passenger.transform.parent == transform) {
                    Effect.SetActive(true);
                }
            }
            else {
                Effect.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Disabling clears the guard like Reset, but leaves the passenger untouched.
    /// </summary>
    void OnDisable() {
        _initialized = false;
        Effect.SetActive(false);
    }
}
