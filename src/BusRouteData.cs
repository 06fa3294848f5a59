using System.Collections.Generic;

/// <summary>
/// A stop of a bus route: its road waypoint, its trigger area and the path to it.
/// </summary>
public class BusRouteData {
    public TrafficWaypoint BusStopWaypoint;
    public BusStopTriggerArea BusStopTrigger;
    public List<TrafficWaypoint> Path;

    public BusRouteData(TrafficWaypoint wp, BusStopTriggerArea trigger, List<TrafficWaypoint> path) {
        BusStopWaypoint = wp;
        BusStopTrigger = trigger;
        Path = path;
    }
}
