using System;

/// <summary>
/// A renderer that takes the paint ("child" or "parent:child") and the material slot it goes in.
/// </summary>
[Serializable]
public class PaintRendererData {
    public string RendererObject;
    public int MaterialSlot;
}
