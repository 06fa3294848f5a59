/*
 * Switches the three lamp objects of a traffic light, with fixed single-colour states plus a free
 * combination.
 */
using UnityEngine;

public class TrafficLight : MonoBehaviour {
    public GameObject GreenLight;
    public GameObject YellowLight;
    public GameObject RedLight;

    /// <summary>
    /// Each fixed state sets all three lamps, so the previous state never lingers.
    /// </summary>
    public void SetGreen() {
        GreenLight.SetActive(true);
        RedLight.SetActive(false);
        YellowLight.SetActive(false);
    }

    public void SetRed() {
        GreenLight.SetActive(false);
        RedLight.SetActive(true);
        YellowLight.SetActive(false);
    }

    public void SetYellow() {
        GreenLight.SetActive(false);
        RedLight.SetActive(false);
        YellowLight.SetActive(true);
    }

    public void TurnOffLights() {
        GreenLight.SetActive(false);
        RedLight.SetActive(false);
        YellowLight.SetActive(false);
    }

    /// <summary>
    /// Unlike the fixed states, this allows any mix, such as red with yellow.
    /// </summary>
    public void SetLights(bool red, bool yellow, bool green) {
        GreenLight.SetActive(green);
        RedLight.SetActive(red);
        YellowLight.SetActive(yellow);       
    }
}
