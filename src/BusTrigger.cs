using UnityEngine;

/// <summary>
/// The vehicle's trigger: every trigger it enters goes to the vehicle's OnBusTrigger.
/// </summary>
public class BusTrigger : MonoBehaviour {
    void OnTriggerEnter(Collider other) {
        GetComponentInParent<PTSInputManager>().OnBusTrigger(other);
    }
}
