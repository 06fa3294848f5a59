using System;

/// <summary>
/// A further section of an articulated vehicle: which PaintData renderer it uses and its own light
/// slots (-1 for none).
/// </summary>
[Serializable]
public class VehicleSection {
    public int PaintDataIdx;
    public int BrakePaintSlot = -1;
    public int DirLeftSlot = -1;
    public int DirRightSlot = -1;
    public int ReversePaintSlot = -1;
}
