using UnityEngine;

/// <summary>
/// Keeps the person turned toward LookAtTarget, while there is one.
/// </summary>
public class NPCCharacterLookAt : MonoBehaviour {
    public Transform LookAtTarget;

    void LateUpdate() {
        if (LookAtTarget != null) GetComponent<NPCMovement>().TurnTo(LookAtTarget.position);
    }
}
