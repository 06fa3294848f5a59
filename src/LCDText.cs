using UnityEngine;

/// <summary>
/// One destination display of a bus, showing Text.
/// </summary>
public class LCDText : MonoBehaviour {
    public string Text { get; set; }
}
