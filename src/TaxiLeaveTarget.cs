public class TaxiLeaveTarget : NPCMovementTarget {
    public TaxiInputManager Taxi;

    public override NPCMovementTarget GetNextTarget(NPCMovement npc) => Taxi.FindNextLeaveTarget(this, npc);

    public override void Finish(NPCMovement npc) {
        base.Finish(npc);
        ChangeParent = false;
    }

}
