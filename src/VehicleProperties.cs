using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A vehicle's content (levels, paints, upgrades, streamed meshes, light slots) and the player's
/// progress with it. DataIdx is its index in the game data's Vehicles.
/// </summary>
public class VehicleProperties : MonoBehaviour {
    public int ID;
    public string Name;
    public int DataIdx;
    public int XP;
    public int UnlockCost;  // the player's XP that unlocks the vehicle
    public int ActiveLevel;
    public int ActivePaint;
    public int StationCam;  // the stop camera a bus starts with
    public int DirLeftSlot = -1;  // material slots of the lights that take the paint, -1 for none
    public int DirRightSlot = -1;
    public int BrakePaintSlot = -1;
    public int ReversePaintSlot = -1;
    public LevelProperties[] Levels;
    public PaintProperties[] Paints;
    public UpgradeProperties[] Upgrades;
    public StreamingMeshData[] MeshAssets;
    public VehicleSection[] Sections;

    public LevelProperties GetActiveLevel() {
        return Levels[ActiveLevel];
    }

    public PaintProperties GetActivePaint() {
        return Paints[ActivePaint];
    }

    /// <summary>The mode of the first level's first mission.</summary>
    public GameMode GetDefaultGameMode() {
        return Levels[0].LevelData.Missions[0].Mode;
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
