using UnityEngine;

/// <summary>
/// A bus terminal and the arrows that show the way in to its stop and out again.
/// </summary>
public class IWBusTerminal : MonoBehaviour {
    public GameObject EnterTurnLeft;
    public GameObject EnterTurnRight;
    public GameObject ExitTurnLeft;
    public GameObject ExitTurnRight;

    public void ResetDirectionArrows() {
        EnterTurnLeft.SetActive(false);
        EnterTurnRight.SetActive(false);
        ExitTurnLeft.SetActive(false);
        ExitTurnRight.SetActive(false);
    }
}
