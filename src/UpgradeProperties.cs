using System;

/// <summary>
/// An upgrade of a vehicle, active once bought.
/// </summary>
[Serializable]
public class UpgradeProperties {
    public bool Active;
}
