using System;
using UnityEngine;

/// <summary>
/// A place of a cell a route can go to (a bus stop, a taxi stand): its asset, its road waypoint
/// and the side of the cell it is reached from.
/// </summary>
[Serializable]
public class IWDestination {
    public IWDestinationType Type;
    public MonoBehaviour Asset;
    public TrafficWaypoint Waypoint;
    public int AccessFrom;
}
