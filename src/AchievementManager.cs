using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Progress per achievement id: 1 once a one-off achievement is done, else the highest count
/// reached. Kept in the save, and handed on to the platform's achievements when signed in.
/// </summary>
public class AchievementManager {
    static AchievementManager _instance;

    Dictionary<string, int> _progress = new Dictionary<string, int>();

    public static AchievementManager Instance {
        get {
            if (_instance == null) _instance = new AchievementManager();
            return _instance;
        }
    }

    public void SetProgress(string id, bool done) {
        if (done) SetProgress(id, 1);
    }

    // Progress only grows: a lower count than the one held is ignored.
    public void SetProgress(string id, int progress) {
        int held;
        if (_progress.TryGetValue(id, out held) && held >= progress) return;
        _progress[id] = progress;

        if (Social.localUser != null && Social.localUser.authenticated) {
            Social.ReportProgress(id, progress, null);
        }
    }

    public object Serialize() {
        return new Dictionary<string, int>(_progress);
    }

    public void DeSerialize(IDictionary data) {
        _progress.Clear();
        if (data == null) return;
        foreach (object key in data.Keys) {
            _progress[key as string] = SSTools.GetDictInt(key as string, data);
        }
    }

    public void Clear() {
        _progress.Clear();
    }
}
