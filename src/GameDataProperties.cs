using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The game's content (every vehicle with its levels and upgrades, set up in the scene) and the
/// progress part of the save.
/// </summary>
public class GameDataProperties : MonoBehaviour {
    public VehicleProperties[] Vehicles;

    /// <summary>
    /// One entry per vehicle: XP, active level and paint, upgrades and each level's data. Setting
    /// it restores the vehicles found in it by ID.
    /// </summary>
    public object Data {
        get {
            List<object> data = new List<object>();
            foreach (VehicleProperties v in Vehicles) data.Add(v.Data);
            return data;
        }
        set {
            IList data = value as IList;
            if (data == null) return;
            foreach (object o in data) {
                IDictionary vd = o as IDictionary;
                VehicleProperties v = GetVehicle(SSTools.GetDictInt("ID", vd));
                if (vd != null && v != null) v.Data = vd;
            }
        }
    }

    public VehicleProperties GetVehicle(int id) {
        foreach (VehicleProperties v in Vehicles) {
            if (v.ID == id) return v;
        }
        return null;
    }
}
