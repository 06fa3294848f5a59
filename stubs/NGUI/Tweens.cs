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

    public void SetOnFinished(EventDelegate.Callback del) {
        onFinished.Clear();
        onFinished.Add(new EventDelegate(del));
    }

    public void AddOnFinished(EventDelegate.Callback del) {
        onFinished.Add(new EventDelegate(del));
    }

    /// <summary>Back to the start of the direction it plays in.</summary>
    public void ResetToBeginning() {
        _factor = _direction > 0f ? 0f : 1f;
        OnUpdate(_factor);
    }

    void Update() {
        _factor = Math.Clamp(_factor + _direction * Time.deltaTime / duration, 0f, 1f);
        OnUpdate(_factor);
        if (_direction > 0f ? _factor < 1f : _factor > 0f) return;
        enabled = false;
        foreach (EventDelegate d in onFinished.ToArray()) d.Execute();
    }

    protected virtual void OnUpdate(float factor) { }
}

public class TweenAlpha : UITweener {
    public float from = 0f;
    public float to = 1f;

    public float value { get; set; }

    protected override void OnUpdate(float factor) {
        value = from + (to - from) * factor;
    }
}

public class TweenScale : UITweener {
    public Vector3 from = Vector3.one;
    public Vector3 to = Vector3.one;

    protected override void OnUpdate(float factor) {
        transform.localScale = Vector3.Lerp(from, to, factor);
    }
}

/// <summary>Moves and turns its object from one transform's place to another's.</summary>
public class TweenTransform : UITweener {
    public Transform from;
    public Transform to;

    protected override void OnUpdate(float factor) {
        if (from == null || to == null) return;
        transform.position = Vector3.Lerp(from.position, to.position, factor);
        transform.rotation = factor < 1f ? from.rotation : to.rotation;
    }
}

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
