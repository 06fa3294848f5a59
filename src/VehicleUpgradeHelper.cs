using UnityEngine;

/// <summary>
/// One upgrade toggle in the vehicle upgrade list: it turns its upgrade on or off, unless locked,
/// and reports the change through the callback given to Initialize with object[] { helper }.
/// </summary>
public class VehicleUpgradeHelper : MonoBehaviour {
    UpgradeProperties _up;
    bool _locked;
    SSTools.CallbackArg _changedCallback;

    public UpgradeProperties UpgradeProperties {
        get { return _up; }
    }

    void Awake() {
        GetComponent<UIToggle>().onChange.Add(new EventDelegate(OnToggleChanged));
    }

    public void Initialize(SSNotification notification, UpgradeProperties up, bool locked, SSTools.CallbackArg changedCallback) {
        _up = null;
        _locked = locked;
        _changedCallback = changedCallback;
        GetComponent<UIButton>().isEnabled = !locked;
        GetComponent<UIToggle>().value = up.Active;
        _up = up;
    }

    void OnToggleChanged() {
        if (_up == null) return;
        UIToggle toggle = GetComponent<UIToggle>();
        if (_locked) {
            toggle.value = _up.Active;
            return;
        }
        _up.Active = toggle.value;
        if (_changedCallback != null) _changedCallback(new object[] { this });
    }
}
