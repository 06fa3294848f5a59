public class TaxiPathTarget : NPCMovementTarget {
    public override NPCMovementTarget GetNextTarget(NPCMovement npc) {
        return NextTargets.Length == 1 ? NextTargets[0] : null;
    }
}
