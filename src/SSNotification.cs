using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shows messages one at a time on its label, each for ShowTime seconds, then the next queued one.
/// </summary>
public class SSNotification : MonoBehaviour {
    public UILabel Label;
    public float ShowTime = 3f;

    List<string> _queue = new List<string>();
    bool _showing;
    float _hideAt;

    /// <summary>A message shown now replaces the one on the label; the others wait their turn.</summary>
    public void Add(string message, bool now = false) {
        if (now) {
            _queue.Insert(0, message);
            if (_showing) CancelActiveMessage(true);
        }
        else {
            _queue.Add(message);
        }
        if (!_showing) ShowNext();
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
        _showing = true;
        _hideAt = Time.time + ShowTime;
    }
}
