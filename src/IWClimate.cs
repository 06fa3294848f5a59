using UnityEngine;

/// <summary>
/// The open world's time of day.
/// </summary>
public class IWClimate : MonoBehaviour {
    public bool Night;

    public static IWClimate Instance { get; private set; }

    void Awake() {
        Instance = this;
    }
}
