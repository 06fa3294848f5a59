/*
 * Holds one level's per-profile progress and converts it to and from a compact integer list used
 * in save data.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

public class LevelProperties : MonoBehaviour {
    public int ActiveMission = 0;  // current active mission for current profile
    public int MaxMission = -1;
    public bool Locked = false;
    public int DayTime = 0;  // 0 = automatic, 1 = day, 2 = night
    public bool DayNight = true;  // if false, the level is day-only, night option is ignored for this level
    public int UnlockMission = 11;  // how many mission to complete before unlocking this level (11 - to complete level)
    public LevelData LevelData;
    public LevelProperties UnlockLevel;

    string _mapname;

    public int LevelID {
        get { return LevelData.LevelID; }
    }

    public string MapName {
        get { return this._mapname; }
        set { this._mapname = value; }
    }

    /// <summary>
    /// The getter writes just [LevelID] while progress is at its defaults, else [LevelID,
    /// ActiveMission, MaxMission, DayTime]; e.g. mission 2 of max 5 at night gives [id, 2, 5, 2].
    /// </summary>
    public IList Data {
        get {
            List<int> tuple = new List<int>();
            tuple.Add(LevelID);
            if(ActiveMission > 0 || MaxMission != -1 || DayTime != 0) {
                tuple.Add(ActiveMission);
                tuple.Add(MaxMission);
                tuple.Add(DayTime);
            }
            return tuple;
        }
        set {
            // Index 0 is not read back; with 11 missions, [id, 15, 20, 2] clamps ActiveMission and
            // MaxMission to 10 and sets DayTime to 2.
            if(value.Count > 1) {
                ActiveMission = Convert.ToInt32(value[1]);
                if(ActiveMission >= LevelData.Missions.Length) ActiveMission = LevelData.Missions.Length - 1;
                if(ActiveMission < 0) ActiveMission = 0;

                MaxMission = Convert.ToInt32(value[2]);
                // A MaxMission past the last mission counts as the level completed, so a following
                // level still locked at -1 is opened at mission 0.
                if(MaxMission >= LevelData.Missions.Length) {
                    MaxMission = LevelData.Missions.Length - 1;

                    if(this.UnlockLevel != null && this.UnlockLevel.MaxMission < 0) {  // old save
                        UnlockLevel.ActiveMission = 0;
                        UnlockLevel.MaxMission = 0;
                    }
                }
                if(value.Count > 3) DayTime = Convert.ToInt32(value[3]);
            }
        }
    }
}
