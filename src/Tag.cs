using UnityEngine;

/// <summary>
/// Values a scene attaches to an object, read by the scripts that handle it.
/// </summary>
public class Tag : MonoBehaviour {
    public int IntValue;
    public string StringValue;
    public object ObjectValue;
}
