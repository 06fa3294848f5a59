// Stand-in for the vp_Timer utility: calls back on the engine's clock after a delay, repeating
// for its iterations at its interval; Cancel stops it. A timer is an object of the loaded scene
// and is gone (false) once done or cancelled.
using UnityEngine;

public class vp_Timer : MonoBehaviour {
    public delegate void Callback();
    public delegate void ArgCallback(object args);

    Callback _callback;
    float _due;
    float _interval;
    int _left;

    public static vp_Timer In(float time, Callback function, int iterations = 1, float interval = 0f) {
        vp_Timer timer = new GameObject("vp_Timer").AddComponent<vp_Timer>();
        timer._callback = function;
        timer._due = Time.time + time;
        timer._left = iterations;
        timer._interval = interval;
        return timer;
    }

    public static vp_Timer In(float time, ArgCallback function, object args, int iterations = 1, float interval = 0f) {
        return In(time, () => function(args), iterations, interval);
    }

    public void Cancel() {
        DestroyImmediate(gameObject);
    }

    void Update() {
        if (Time.time + 0.0001f < _due) return;
        _left--;
        _due = Time.time + _interval;
        if (_left <= 0) Destroy(gameObject);
        _callback();
    }
}
