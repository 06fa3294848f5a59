using UnityEngine;

/// <summary>
/// A bus stop inside a bus terminal, on the near or the opposite side of the road.
/// </summary>
public class IWCustomStop : MonoBehaviour {
    public bool OppositeSide;
}
