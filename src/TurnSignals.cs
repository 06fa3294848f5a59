/*
 * SetDirLights stores both sides in Left and Right and turns each side's light objects on or off
 * to match; nothing here makes them blink.
 */
using UnityEngine;

/// <summary>
/// The vehicle's direction lights.
/// </summary>
public class TurnSignals : MonoBehaviour {
    public GameObject[] LeftLights = new GameObject[0];
    public GameObject[] RightLights = new GameObject[0];

    public bool Left { get; private set; }
    public bool Right { get; private set; }

    public void SetDirLights(bool left, bool right) {
        Left = left;
        Right = right;
        foreach (GameObject l in LeftLights) l.SetActive(left);
        foreach (GameObject l in RightLights) l.SetActive(right);
    }
}
