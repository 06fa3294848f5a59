// Stand-in for the NGUI UI toolkit's controls: a button runs its onClick, with UIButton.current
// set, when the host taps it (Host.Tap) and only while it is enabled; an input holds its text.
using System.Collections.Generic;
using UnityEngine;

public class UIButton : MonoBehaviour {
    public static UIButton current;

    public List<EventDelegate> onClick = new List<EventDelegate>();

    public bool isEnabled { get; set; } = true;

    void OnClick() {
        if (!isEnabled) return;
        current = this;
        foreach (EventDelegate d in onClick.ToArray()) d.Execute();
        current = null;
    }
}

public class UIInput : MonoBehaviour {
    public string value { get; set; } = string.Empty;
    public string defaultText { get; set; } = string.Empty;

    protected virtual void OnSelect(bool isSelected) { }
}
