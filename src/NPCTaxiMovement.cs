using UnityEngine;

/// <summary>
/// A taxi customer: Safe once it has stopped walking (seated, or out of the car), until the taxi
/// sends it on again.
/// </summary>
public class NPCTaxiMovement : NPCMovement {
    public bool Safe;

    /// <summary>Ready for a new pickup: standing, unhurt, nowhere to go.</summary>
    public void Initialize() {
        SetTarget(null);
        Safe = true;
        StartSitCarAnimation(false);
        HitTrigger.enabled = true;
    }

    public void StartSitCarAnimation(bool sit) {
        SetAnimatorVariable("SitCar", sit);
    }

    protected override void Update() {
        base.Update();
        if (!GetComponent<CharacterController>().enabled) Safe = true;
    }
}
