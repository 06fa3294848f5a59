using System;

/// <summary>
/// An upgrade of a vehicle, active once bought; it needs UnlockCost XP on its vehicle.
/// </summary>
[Serializable]
public class UpgradeProperties {
    public string Name;
    public bool Active;
    public int UnlockCost;
    public VehicleProperties Vehicle;
}
