using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A bus stop. Armed (Initialize), it has a waiting passenger at each of its spots, each tagged
/// with the stop; Reset is false until the level's stops are reset. It is the bus's stop while the
/// bus's trigger is in it.
/// </summary>
public class BusStopTriggerArea : MonoBehaviour {
    public GameObject StopEffect;
    public Transform[] WaitingSpots;
    public TrafficWaypoint Waypoint;  // where the bus stops on the road
    public List<NPCMovement> Passengers = new List<NPCMovement>();

    List<NPCMovement> _knocked = new List<NPCMovement>();
    bool _reset = true;

    public bool Reset {
        get { return _reset; }
    }

    public void Initialize(GameObject[] passengers) {
        foreach (NPCMovement npc in Passengers) DestroyImmediate(npc.gameObject);
        foreach (NPCMovement npc in _knocked) DestroyImmediate(npc.gameObject);
        Passengers.Clear();
        _knocked.Clear();
        foreach (Transform spot in WaitingSpots) {
            GameObject go = Instantiate<GameObject>(passengers[Random.Range(0, passengers.Length)], spot.position, spot.rotation);
            AddPassenger(go.GetComponent<NPCMovement>());
        }
        _reset = false;
    }

    internal void Rearm() {
        _reset = true;
        StopEffect.SetActive(false);
    }

    /// <summary>Up to count of the waiting passengers, to board.</summary>
    public List<NPCMovement> Enter(List<NPCMovement> list, int count) {
        list.Clear();
        foreach (NPCMovement npc in Passengers) {
            if (list.Count >= count) break;
            list.Add(npc);
        }
        return list;
    }

    public void AddPassenger(NPCMovement npc) {
        if (!Passengers.Contains(npc)) Passengers.Add(npc);
        npc.transform.parent = transform;
        Tag tag = npc.GetComponent<Tag>();
        if (tag == null) tag = npc.gameObject.AddComponent<Tag>();
        tag.ObjectValue = this;
    }

    public void RemovePassenger(NPCMovement npc) {
        Passengers.Remove(npc);
        Tag tag = npc.GetComponent<Tag>();
        if (tag != null) tag.ObjectValue = null;
    }

    /// <summary>A waiting passenger knocked out by the bus lies here, out of the queue, until the stop is armed again.</summary>
    public void AddKnockedPassenger(NPCMovement npc) {
        _knocked.Add(npc);
    }

    void OnTriggerEnter(Collider other) {
        if (other.GetComponent<BusTrigger>() != null) other.GetComponentInParent<BusInputManager>().BusStop = this;
    }

    void OnTriggerExit(Collider other) {
        if (other.GetComponent<BusTrigger>() == null) return;
        BusInputManager bus = other.GetComponentInParent<BusInputManager>();
        if (bus.BusStop == this) bus.BusStop = null;
    }
}
