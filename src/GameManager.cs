using UnityEngine;

/// <summary>
/// The level scene's manager: Instance() is the one of the loaded scene.
/// </summary>
public class GameManager : MonoBehaviour {
    static GameManager _instance;

    public static GameManager Instance() {
        return _instance;
    }

    protected virtual void Awake() {
        _instance = this;
    }

    public static Transform FindChildTransform(string name, Transform parent) {
        return SSTools.FindChildTransform(name, parent);
    }
}
