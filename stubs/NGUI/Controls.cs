// Stand-in for the NGUI UI toolkit's controls. A button runs its onClick, with UIButton.current
// set, when the host taps it (Host.Tap) and only while it is enabled. Setting a toggle's or a
// slider's value runs its onChange with UIToggle.current / UIProgressBar.current set; a toggle
// in a group unchecks the others of its group first. A grid lays its children out in a row; centring
// on a child moves the panel's view onto it; a wrap content fills its children in as items.
using System.Collections.Generic;
using UnityEngine;

public class UIButton : MonoBehaviour {
    public static UIButton current;

    public List<EventDelegate> onClick = new List<EventDelegate>();

    public bool isEnabled { get; set; } = true;

    void OnClick() {
        if (!isEnabled) return;
        UIButton previous = current;
        current = this;
        foreach (EventDelegate d in onClick.ToArray()) d.Execute();
        current = previous;
    }
}

public class UIToggle : MonoBehaviour {
    public static UIToggle current;
    static List<UIToggle> _all = new List<UIToggle>();

    public int group;
    public List<EventDelegate> onChange = new List<EventDelegate>();
    bool _value;

    public bool value {
        get { return _value; }
        set {
            if (_value == value) return;
            if (value && group != 0) {
                foreach (UIToggle other in _all.ToArray()) {
                    if (other != this && other && other.group == group) other.value = false;
                }
            }
            _value = value;
            UIToggle previous = current;
            current = this;
            foreach (EventDelegate d in onChange.ToArray()) d.Execute();
            current = previous;
        }
    }

    void Awake() {
        _all.Add(this);
    }

    void OnDestroy() {
        _all.Remove(this);
    }

    // A checked toggle of a group stays checked when tapped.
    void OnClick() {
        if (group == 0 || !_value) value = !_value;
    }
}

public class UIProgressBar : MonoBehaviour {
    public static UIProgressBar current;

    public List<EventDelegate> onChange = new List<EventDelegate>();
    float _value;

    public float value {
        get { return _value; }
        set {
            value = System.Math.Clamp(value, 0f, 1f);
            if (_value == value) return;
            _value = value;
            UIProgressBar previous = current;
            current = this;
            foreach (EventDelegate d in onChange.ToArray()) d.Execute();
            current = previous;
        }
    }
}

public class UISlider : UIProgressBar { }

/// <summary>Hands the object's presses (Host.Press) to onPress.</summary>
public class UIEventListener : MonoBehaviour {
    public delegate void BoolDelegate(GameObject go, bool state);

    public BoolDelegate onPress;

    public static UIEventListener Get(GameObject go) {
        UIEventListener listener = go.GetComponent<UIEventListener>();
        return listener != null ? listener : go.AddComponent<UIEventListener>();
    }

    void OnPress(bool pressed) {
        if (onPress != null) onPress(gameObject, pressed);
    }
}

public class UIInput : MonoBehaviour {
    public string value { get; set; } = string.Empty;
    public string defaultText { get; set; } = string.Empty;

    protected virtual void OnSelect(bool isSelected) { }
}

public class UIGrid : MonoBehaviour {
    public float cellWidth = 200f;

    public List<Transform> GetChildList() {
        List<Transform> list = new List<Transform>();
        for (int i = 0; i < transform.childCount; i++) list.Add(transform.GetChild(i));
        return list;
    }

    public void Reposition() {
        List<Transform> children = GetChildList();
        for (int i = 0; i < children.Count; i++) children[i].localPosition = new Vector3(i * cellWidth, 0f, 0f);
    }
}

public class UIScrollView : MonoBehaviour { }

public class SpringPanel : MonoBehaviour {
    public delegate void OnFinished();
}

public class UICenterOnChild : MonoBehaviour {
    public SpringPanel.OnFinished onFinished;

    public GameObject centeredObject { get; private set; }

    public void CenterOn(Transform target) {
        centeredObject = target.gameObject;
        UIPanel panel = NGUITools.FindInParents<UIPanel>(gameObject);
        if (panel) panel.MoveView(target.position);
        if (onFinished != null) onFinished();
    }
}

/// <summary>Fills its children in as items: the child at local x = i * itemSize shows item i.</summary>
public class UIWrapContent : MonoBehaviour {
    public delegate void OnInitializeItem(GameObject go, int wrapIndex, int realIndex);

    public OnInitializeItem onInitializeItem;
    public int itemSize = 100;

    protected virtual void Start() {
        UpdateItems();
    }

    protected void UpdateItems() {
        if (onInitializeItem == null) return;
        for (int i = 0; i < transform.childCount; i++) {
            Transform child = transform.GetChild(i);
            onInitializeItem(child.gameObject, i, Mathf.RoundToInt(child.localPosition.x / itemSize));
        }
    }
}

public static class NGUITools {
    /// <summary>A copy of the prefab under the parent, on the parent's layer.</summary>
    public static GameObject AddChild(GameObject parent, GameObject prefab) {
        GameObject go = Host.Clone(prefab, parent.transform);
        go.transform.localPosition = Vector3.zero;
        go.transform.localScale = Vector3.one;
        go.layer = parent.layer;
        return go;
    }

    public static void SetLayer(GameObject go, int layer) {
        go.layer = layer;
        for (int i = 0; i < go.transform.childCount; i++) SetLayer(go.transform.GetChild(i).gameObject, layer);
    }

    public static T FindInParents<T>(GameObject go) where T : Component {
        return go == null ? null : FindInParents<T>(go.transform);
    }

    public static T FindInParents<T>(Transform trans) where T : Component {
        for (Transform t = trans; t != null; t = t.parent) {
            T found = t.GetComponent<T>();
            if (found != null) return found;
        }
        return null;
    }
}
