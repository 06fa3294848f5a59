// Stand-in for the NGUI UI toolkit's tweens and event delegates: a tween plays forward or back
// over its duration in Update, is enabled while it plays, and runs onFinished at the end.
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class UITweener : MonoBehaviour {
    public float duration = 1f;
    public List<EventDelegate> onFinished = new List<EventDelegate>();

    float _factor;
    float _direction = 1f;

    public void PlayForward() {
        _direction = 1f;
        enabled = true;
    }

    public void PlayReverse() {
        _direction = -1f;
        enabled = true;
    }

    void Update() {
        _factor = Math.Clamp(_factor + _direction * Time.deltaTime / duration, 0f, 1f);
        if (_direction > 0f ? _factor < 1f : _factor > 0f) return;
        enabled = false;
        foreach (EventDelegate d in onFinished.ToArray()) d.Execute();
    }
}

public class TweenAlpha : UITweener { }

public class EventDelegate {
    public delegate void Callback();

    internal readonly Callback _callback;

    public EventDelegate(Callback call) {
        _callback = call;
    }

    public void Execute() {
        _callback();
    }
}
