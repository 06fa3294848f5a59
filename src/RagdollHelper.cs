using UnityEngine;

/// <summary>
/// A person's ragdoll: ragdolled, the skeleton's bodies move freely (the animator and walking
/// controller off) and take forces.
/// </summary>
public class RagdollHelper : MonoBehaviour {
    public GameObject SkeletonRoot;

    bool _ragdolled;

    public bool Ragdolled {
        get { return _ragdolled; }
        set {
            _ragdolled = value;
            Animator animator = GetComponent<Animator>();
            if (animator) animator.enabled = !value;
            CharacterController cc = GetComponent<CharacterController>();
            if (cc && value) cc.enabled = false;
            UpdateColliders();
        }
    }

    /// <summary>The skeleton's bodies follow the animation, or are free while ragdolled.</summary>
    public void UpdateColliders() {
        foreach (Rigidbody body in SkeletonRoot.GetComponentsInChildren<Rigidbody>(true)) body.isKinematic = !_ragdolled;
    }

    /// <summary>On the named body part (the skeleton's root when there is none).</summary>
    public void AddForce(Vector3 force, string bodyPart) {
        Transform part = SSTools.FindChildTransform(bodyPart, SkeletonRoot.transform);
        Rigidbody body = (part != null ? part : SkeletonRoot.transform).GetComponent<Rigidbody>();
        if (body != null) body.AddForce(force);
    }
}
