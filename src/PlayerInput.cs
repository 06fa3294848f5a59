using UnityEngine;

/// <summary>
/// The HUD's driving controls: pedals and steering (GetInput, from the subclass for the chosen
/// input mode), the door buttons (a Tag's IntValue: the door, -1 all), direction lights, the held
/// horn and engine start/stop; their presses go to the callbacks the vehicle binds.
/// </summary>
public class PlayerInput : MonoBehaviour {
    public UIButton[] DoorButtons = new UIButton[0];
    public GameObject HornButton;
    public GameObject EngineButton;
    public GameObject EngineStartIcon;
    public GameObject EngineStopIcon;

    protected LocalPlayer _local;

    SSTools.CallbackArg _doors;
    SSTools.Callback _dirLeft;
    SSTools.Callback _dirRight;
    SSTools.CallbackArg _horn;
    SSTools.CallbackArg _engine;

    protected virtual void Start() {
        if (HornButton) UIEventListener.Get(HornButton).onPress += (go, pressed) => _horn(pressed);
        if (EngineButton) UIEventListener.Get(EngineButton).onPress += (go, pressed) => _engine(pressed);
    }

    protected virtual void Update() { }

    public virtual void GetInput(out float throttleInput, out float brakeInput, out float steerInput, out float handbrakeInput) {
        throttleInput = brakeInput = steerInput = handbrakeInput = 0f;
    }

    public virtual void Initialize() {
        _local = LocalPlayer.Instance();
    }

    public virtual void Show(bool show) {
        gameObject.SetActive(show);
    }

    public void BindCallbacks(SSTools.CallbackArg doors, SSTools.Callback dirLeft, SSTools.Callback dirRight, SSTools.CallbackArg horn, SSTools.CallbackArg engineStartStop) {
        _doors = doors;
        _dirLeft = dirLeft;
        _dirRight = dirRight;
        _horn = horn;
        _engine = engineStartStop;
    }

    /// <summary>Only the buttons of the vehicle's doors show (and the one for all).</summary>
    public void SetDoorCount(int count) {
        foreach (UIButton b in DoorButtons) b.gameObject.SetActive(b.GetComponent<Tag>().IntValue < count);
    }

    public void SetDoorsState(bool open, int door) {
        foreach (UIButton b in DoorButtons) {
            int d = b.GetComponent<Tag>().IntValue;
            if (door == -1 || d == door || d == -1) b.GetComponent<UISprite>().spriteName = open ? "DoorOpen" : "DoorClosed";
        }
    }

    public void ShowEngineStart(bool show) {
        EngineStartIcon.SetActive(show);
        EngineStopIcon.SetActive(false);
    }

    public void ShowEngineStop(bool show) {
        EngineStopIcon.SetActive(show);
        EngineStartIcon.SetActive(false);
    }

    public void OnDoorButton() {
        _doors(UIButton.current.GetComponent<Tag>().IntValue);
    }

    public void OnDirLeftButton() {
        _dirLeft();
    }

    public void OnDirRightButton() {
        _dirRight();
    }
}
