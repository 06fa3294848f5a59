/// <summary>
/// A passenger's place in the vehicle, sitting or standing: reaching it, the passenger is on board.
/// </summary>
public class BusFinalTarget : NPCMovementTarget {
    public bool Sit;

    public override void Finish(NPCMovement npc) {
        base.Finish(npc);
        npc.SetAnimatorVariable("Sit", Sit);
        GetComponentInParent<BusInputManager>().AddPassenger(npc);
    }
}
