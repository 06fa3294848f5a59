using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// A vehicle's content (levels, upgrades) and the player's progress with it.
/// </summary>
[Serializable]
public class VehicleProperties {
    public int ID;
    public int XP;
    public int UnlockCost;  // the player's XP that unlocks the vehicle
    public int ActiveLevel;
    public int ActivePaint;
    public LevelProperties[] Levels;
    public UpgradeProperties[] Upgrades;

    public LevelProperties GetActiveLevel() {
        return Levels[ActiveLevel];
    }

    internal IDictionary Data {
        get {
            Dictionary<string, object> data = new Dictionary<string, object>();
            data.Add("ID", ID);
            data.Add("XP", XP);
            data.Add("Level", ActiveLevel);
            data.Add("Paint", ActivePaint);
            List<int> upgrades = new List<int>();
            foreach (UpgradeProperties u in Upgrades) upgrades.Add(u.Active ? 1 : 0);
            data.Add("Upgrades", upgrades);
            List<object> levels = new List<object>();
            foreach (LevelProperties l in Levels) levels.Add(l.Data);
            data.Add("Levels", levels);
            return data;
        }
        set {
            XP = SSTools.GetDictInt("XP", value);
            ActiveLevel = SSTools.GetDictInt("Level", value);
            ActivePaint = SSTools.GetDictInt("Paint", value);
            IList upgrades = value["Upgrades"] as IList;
            for (int i = 0; upgrades != null && i < upgrades.Count && i < Upgrades.Length; i++) {
                Upgrades[i].Active = Convert.ToInt32(upgrades[i]) != 0;
            }
            IList levels = value["Levels"] as IList;
            if (levels == null) return;
            // Each level's tuple starts with its level id.
            foreach (object o in levels) {
                IList tuple = o as IList;
                if (tuple == null || tuple.Count == 0) continue;
                foreach (LevelProperties l in Levels) {
                    if (l.LevelID == Convert.ToInt32(tuple[0])) l.Data = tuple;
                }
            }
        }
    }
}
