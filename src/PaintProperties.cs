using System;
using UnityEngine;

/// <summary>
/// A paint of a vehicle: its material, the renderers it goes on, its swatch sprite and the
/// streamed texture asset; it needs UnlockCost XP on its vehicle.
/// </summary>
[Serializable]
public class PaintProperties {
    public string Name;
    public string SpriteName;
    public string Asset;
    public int UnlockCost;
    public Material Mat;
    public VehicleProperties Vehicle;
    public PaintRendererData[] PaintData;
}
