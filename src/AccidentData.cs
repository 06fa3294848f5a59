using UnityEngine;

/// <summary>
/// The force an accident puts on a passenger.
/// </summary>
public class AccidentData {
    public Vector3 force;
    public NPCMovement npc;

    public AccidentData(Vector3 force, NPCMovement npc) {
        this.force = force;
        this.npc = npc;
    }
}
