/*
 * Steers from device tilt and ramps throttle and brake from two on-screen buttons. Press events
 * set held flags, Update moves each value toward 1 or 0, and GetInput reports the current values.
 */
using UnityEngine;

public class TiltPlayerInput : PlayerInput {

    public GameObject AccelObject;
    public GameObject BrakeObject;

    protected float _accelValue;
    protected float _brakeValue;
    protected int _steerIdx = 0;
    protected float[] _steerVals = new float[10];
    protected bool _accelActive = false;
    protected bool _brakeActive = false;

    protected override void Start() {
        base.Start();
        // Pressing and releasing only set the flags; Update turns them into gradual values.
        UIEventListener.Get(AccelObject).onPress += OnAccelPress;
        UIEventListener.Get(BrakeObject).onPress += OnBrakePress;
    }

    public override void GetInput(out float throttleInput, out float brakeInput, out float steerInput, out float handbrakeInput) {
        throttleInput = 0.0f;
        steerInput = 0.0f;
        brakeInput = 0.0f;
        handbrakeInput = 0.0f;

        brakeInput += _brakeValue;
        throttleInput += _accelValue;
        // The tilt is scaled by sensitivity times 2 and clamped. With sensitivity 1, a tilt of 0.3
        // gives 0.6, and 0.6 already gives the full 1.
        steerInput += Mathf.Clamp(_local.SSensitivity * Input.acceleration.x * 2.0f, -1.0f, 1.0f);
    }

    protected override void Update() {
        base.Update();

        // From zero, throttle reaches 1 after 0.5 s and brake after 0.8 s; both fall from 1 to 0
        // in 0.25 s once released.
        if(!_accelActive) {
            _accelValue = Mathf.MoveTowards(_accelValue, 0.0f, Time.deltaTime * 4.0f);
        }
        else {
            _accelValue = Mathf.MoveTowards(_accelValue, 1.0f, Time.deltaTime * 2.0f);
        }

        if(!_brakeActive) {
            _brakeValue = Mathf.MoveTowards(_brakeValue, 0.0f, Time.deltaTime * 4.0f);
        }
        else {
            _brakeValue = Mathf.MoveTowards(_brakeValue, 1.0f, Time.deltaTime * 1.25f);
        }
    }

    void OnAccelPress(GameObject go, bool state) {
        _accelActive = state;
    }

    void OnBrakePress(GameObject go, bool state) {
        _brakeActive = state;
    }

    public override void Initialize() {
        base.Initialize();

        UIHelper.Instance.AddWidget(AccelObject.GetComponent<UIWidget>(), true);
        UIHelper.Instance.AddWidget(BrakeObject.GetComponent<UIWidget>(), true);
    }

    public override void Show(bool show) {
        base.Show(show);

        // Showing the controls clears held state, so an earlier press doesn't carry over.
        if(show) {
            _accelActive = false;
            _accelValue = 0.0f;
            _brakeActive = false;
            _brakeValue = 0.0f;
        }
    }
}
