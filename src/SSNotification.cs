using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shows messages one at a time on its label, each for ShowTime seconds, then the next queued one.
/// </summary>
public class SSNotification : MonoBehaviour {
    public UILabel Label;
    public float ShowTime = 3f;

    List<string> _queue = new List<string>();
    int _nowCount;
    bool _showing;
    float _hideAt;

    /// <summary>A message shown now goes ahead of the queued ones (after earlier ones shown now): at once
    /// when the label is free, else right after the shown message, which keeps its time.</summary>
    public void Add(string message, bool now = false) {
        if (now) _queue.Insert(_nowCount++, message);
        else _queue.Add(message);
        if (!_showing) ShowNext();
    }

    /// <summary>Seconds until the messages waiting now have all been shown.</summary>
    public float TimeLeft {
        get { return (_showing ? _hideAt - Time.time : 0f) + _queue.Count * ShowTime; }
    }

    /// <summary>Drops the shown message; the next one follows. Nothing fades here, so a cancel is always immediate.</summary>
    public void CancelActiveMessage(bool immediate) {
        if (!_showing) return;
        _showing = false;
        ShowNext();
    }

    void Update() {
        if (_showing && Time.time >= _hideAt) {
            _showing = false;
            ShowNext();
        }
    }

    void ShowNext() {
        if (_queue.Count == 0) {
            Label.text = string.Empty;
            return;
        }
        Label.text = _queue[0];
        _queue.RemoveAt(0);
        if (_nowCount > 0) _nowCount--;
        _showing = true;
        _hideAt = Time.time + ShowTime;
    }
}
