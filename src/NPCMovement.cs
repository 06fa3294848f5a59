using System;
using UnityEngine;

/// <summary>
/// A walking person. It walks to its target in Update with its CharacterController on; there it
/// asks the target for the next one, then lets the target finish with it, and stands (or sits)
/// still with the controller off when there is none.
/// </summary>
public class NPCMovement : MonoBehaviour {
    public Animator Animator;
    public Collider HitTrigger;
    public Transform LeftHandIK;  // the hands' grips on the vehicle's hand rails, if any
    public Transform RightHandIK;
    public bool Wave;
    public float Speed = 1.5f;

    NPCMovementTarget _target;
    NPCMovementTarget _last;

    public Transform Transf {
        get { return transform; }
    }

    /// <summary>The target it walks to, or last reached.</summary>
    public NPCMovementTarget LastTarget {
        get { return _last; }
    }

    /// <summary>A person given somewhere to go is out and walking.</summary>
    public void SetTarget(NPCMovementTarget target) {
        _target = target;
        if (target != null) {
            _last = target;
            gameObject.SetActive(true);
        }
        GetComponent<CharacterController>().enabled = target != null;
        SetAnimatorVariable("Walk", target != null);
    }

    public void SetAnimatorVariable(string name, bool value) {
        if (Animator != null) Animator.SetBool(name, value);
    }

    public void StopWave() {
        Wave = false;
        SetAnimatorVariable("Wave", false);
    }

    /// <summary>Turns about its up axis to face the point.</summary>
    internal void TurnTo(Vector3 point) {
        Vector3 d = point - transform.position;
        transform.rotation = Quaternion.Euler(0f, (float)(Math.Atan2(d.x, d.z) * 180.0 / Math.PI), 0f);
    }

    protected virtual void Update() {
        if (Wave) SetAnimatorVariable("Wave", true);
        if (_target == null) return;
        Vector3 d = _target.transform.position - transform.position;
        float step = Speed * Time.deltaTime;
        if (d.magnitude > step) {
            transform.position = transform.position + d.normalized * step;
            return;
        }
        transform.position = _target.transform.position;
        NPCMovementTarget reached = _target;
        NPCMovementTarget next = reached.GetNextTarget(this);
        reached.Finish(this);
        if (_target == reached) SetTarget(next);
    }
}
