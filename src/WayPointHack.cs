/*
 * On Awake, replaces From's destinations with To alone, so traffic at From continues only to To.
 */
using UnityEngine;

public class WayPointHack : MonoBehaviour
{
	public TrafficWaypoint From;
	public TrafficWaypoint To;

	void Awake()
	{
		From.Destinations = new TrafficWaypoint[] { To };
	}
}
