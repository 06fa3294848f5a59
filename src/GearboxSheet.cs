/// <summary>
/// Gearbox choice, shown before the first level when none has been chosen.
/// </summary>
public class GearboxSheet : MenuSheet {
}
