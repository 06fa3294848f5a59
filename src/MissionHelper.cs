using UnityEngine;

/// <summary>
/// A mission button of a level item: its parts and the mission it stands for. Its toggle's change
/// runs OnCheckedCallback.
/// </summary>
public class MissionHelper : MonoBehaviour {
    public GameObject Locked;
    public UILabel NumberLabel;
    public UISprite Background;
    public SSTools.Callback OnCheckedCallback;
    public MissionData Mission;
    public int MissionIdx;
    public int Level;

    void Awake() {
        GetComponent<UIToggle>().onChange.Add(new EventDelegate(OnChecked));
    }

    void OnChecked() {
        if (OnCheckedCallback != null) OnCheckedCallback();
    }
}
