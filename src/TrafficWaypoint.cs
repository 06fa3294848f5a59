using UnityEngine;

/// <summary>
/// A point of the road network; traffic goes on to one of its Destinations. Stop marks a red
/// light.
/// </summary>
public class TrafficWaypoint : MonoBehaviour {
    public TrafficWaypoint[] Destinations = new TrafficWaypoint[0];
    public bool Stop;

    public Transform Transf {
        get { return transform; }
    }
}
