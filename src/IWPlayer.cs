using UnityEngine;

/// <summary>
/// The player in the open world: the cell of the waypoint the vehicle last passed.
/// </summary>
public class IWPlayer : MonoBehaviour {
    public IWCell Cell;

    public static IWPlayer Instance { get; private set; }

    void Awake() {
        Instance = this;
    }
}
