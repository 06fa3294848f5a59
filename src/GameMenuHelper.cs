using UnityEngine;

/// <summary>
/// The level's HUD parts the vehicle scripts reach: the passengers-moving sound, the route distance
/// and the stop request sign.
/// </summary>
public class GameMenuHelper : MonoBehaviour {
    public AudioSource PassengerMoving;
    public UILabel RouteDistance;
    public GameObject RequestStop;

    public static GameMenuHelper Instance { get; private set; }

    void Awake() {
        Instance = this;
    }
}
