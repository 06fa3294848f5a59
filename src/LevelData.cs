/*
 * Declares per-mission settings and level assets; CreateAssetMenu lets LevelData assets be created
 * from the editor's Assets menu.
 */
using System;
using UnityEngine;

[Serializable]
public class MissionData {
    public bool ReachFinish = true;
    public GameMode Mode = GameMode.eFreedrive;
    public int SpawnPoint = -1;
    public int MaxStops = -1;
    public int MaxDistance = -1;
    public int MinimumScore = 0;
    public bool Custom = false;

    /// <summary>
    /// Private and without SerializeField, so Unity does not store it and Success starts false
    /// whenever the asset is deserialized.
    /// </summary>
    bool _success = false;
    public bool Success {
        get { return _success; }
        set { _success = value; }
    }
}

[CreateAssetMenu]
public class LevelData : ScriptableObject {
    public int LevelID = 0;
    public string Name = null;
    public string Map = null;
    public int BonusXP = 0;
    public MissionData[] Missions = null;
    public int TrafficLimit = 4;
}
