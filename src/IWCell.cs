using UnityEngine;

/// <summary>
/// A cell of the open world's grid, at (X, Y), holding its road and its destinations.
/// </summary>
public class IWCell : MonoBehaviour {
    public int X;
    public int Y;
    public bool EnableDestinations = true;
    public IWDestination[] Destinations = new IWDestination[0];
}
