/*
 * Widgets added through AddWidget or AddAll, inactive ones included, get UpdateAnchors on every
 * change of screen size, which Update finds by comparing Screen width and height with the last
 * values seen. Instance is the UIHelper that woke last.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps the HUD's registered widgets on their anchors: they are placed again whenever the screen
/// changes size.
/// </summary>
public class UIHelper : MonoBehaviour {
    List<UIWidget> _widgets = new List<UIWidget>();
    /// <summary>
    /// Both start at zero, so the first Update with a nonzero screen re-anchors every registered
    /// widget.
    /// </summary>
    int _width;
    int _height;

    public static UIHelper Instance { get; private set; }

    void Awake() {
        Instance = this;
    }

    public void AddWidget(UIWidget widget, bool update) {
        if (!_widgets.Contains(widget)) _widgets.Add(widget);
        if (update) widget.UpdateAnchors();
    }

    public void AddAll(Transform root) {
        foreach (UIWidget w in root.gameObject.GetComponentsInChildren<UIWidget>(true)) AddWidget(w, true);
    }

    public void RemoveAll(Transform root) {
        foreach (UIWidget w in root.gameObject.GetComponentsInChildren<UIWidget>(true)) _widgets.Remove(w);
    }

    void Update() {
        if (Screen.width == _width && Screen.height == _height) return;
        _width = Screen.width;
        _height = Screen.height;
        foreach (UIWidget w in _widgets) {
            if (w) w.UpdateAnchors();
        }
    }
}
