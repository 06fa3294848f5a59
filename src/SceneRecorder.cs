using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Records where every part of its object is, each frame while recording; stopped, it plays the
/// recording back from its start, over again, until ShowTime puts the parts back where they were at
/// that time of the recording.
/// </summary>
public class SceneRecorder : MonoBehaviour {
    Transform[] _parts = new Transform[0];
    List<float> _times = new List<float>();
    List<Vector3[]> _positions = new List<Vector3[]>();
    List<Quaternion[]> _rotations = new List<Quaternion[]>();
    bool _recording;
    bool _playing;
    float _start;

    /// <summary>Starts a new recording, the current frame at the given time.</summary>
    public void Record(float time) {
        _parts = gameObject.GetComponentsInChildren<Transform>(true);
        _times.Clear();
        _positions.Clear();
        _rotations.Clear();
        _start = Time.time - time;
        _recording = true;
        Capture();
    }

    public void Stop() {
        _recording = false;
        _playing = true;
        _start = Time.time;
    }

    public void ShowTime(float time) {
        _playing = false;
        Show(time);
    }

    void Show(float time) {
        int frame = 0;
        while (frame + 1 < _times.Count && _times[frame + 1] <= time) frame++;
        if (frame >= _times.Count) return;
        for (int i = 0; i < _parts.Length; i++) {
            _parts[i].position = _positions[frame][i];
            _parts[i].rotation = _rotations[frame][i];
        }
    }

    void LateUpdate() {
        if (_recording) Capture();
        else if (_playing && _times.Count > 0) {
            float length = _times[_times.Count - 1];
            Show(length > 0f ? (Time.time - _start) % length : 0f);
        }
    }

    void Capture() {
        _times.Add(Time.time - _start);
        _positions.Add(System.Array.ConvertAll(_parts, p => p.position));
        _rotations.Add(System.Array.ConvertAll(_parts, p => p.rotation));
    }
}
