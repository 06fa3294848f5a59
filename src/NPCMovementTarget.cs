using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A place people walk to, leading on to one of its NextTargets. With ChangeParent it takes a
/// person into the vehicle it belongs to, or out of it (the vehicle's RemovePassenger) when the
/// person was inside.
/// </summary>
public class NPCMovementTarget : MonoBehaviour {
    public NPCMovementTarget[] NextTargets = new NPCMovementTarget[0];
    public bool ChangeParent;

    List<NPCMovement> _reached = new List<NPCMovement>();

    /// <summary>Forgets who has come this way.</summary>
    public void Reset() {
        _reached.Clear();
    }

    public virtual NPCMovementTarget GetNextTarget(NPCMovement npc) {
        return NextTargets.Length > 0 ? NextTargets[Random.Range(0, NextTargets.Length)] : null;
    }

    public virtual void Finish(NPCMovement npc) {
        if (!_reached.Contains(npc)) _reached.Add(npc);
        if (!ChangeParent) return;
        BusInputManager vehicle = GetComponentInParent<BusInputManager>();
        if (vehicle == null) return;
        if (SSTools.IsParentTransform(npc.transform, vehicle.transform)) {
            npc.transform.parent = null;
            vehicle.RemovePassenger(npc);
        }
        else {
            npc.transform.parent = vehicle.transform;
        }
    }
}
