/// <summary>
/// A point inside the vehicle from which the vehicle finds the passenger's way to a free seat.
/// </summary>
public class BusPathFinderTarget : NPCMovementTarget {
    public override NPCMovementTarget GetNextTarget(NPCMovement npc) {
        return GetComponentInParent<BusInputManager>().FindPassengerTarget(this, npc);
    }
}
