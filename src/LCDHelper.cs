using UnityEngine;

/// <summary>
/// A bus's destination displays: the long (route name) and short (route number) ones.
/// </summary>
public class LCDHelper : MonoBehaviour {
    public LCDText[] Long;
    public LCDText[] Short;
}
