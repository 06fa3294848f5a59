using UnityEngine;

/// <summary>
/// The parts of a list item (objects and widgets) in a fixed order, for the sheet that fills it in.
/// </summary>
public class WidgetHelper : MonoBehaviour {
    public GameObject[] Objects;
    public UIWidget[] Widgets;
}
