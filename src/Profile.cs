/*
 * Wraps a profile dictionary so typed properties read and write its keys directly; LocalPlayer
 * saves this same dictionary, so setters change what gets saved. Stats entries are dictionaries
 * appended to a list under the stats key and handed out wrapped in Stats objects.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections;

public class Profile {
    IDictionary _dict;

    public Profile(IDictionary dict) {
        this._dict = dict;
    }

    public IDictionary Dict {
        get { return _dict; }
    }

    public string SaveKey {
        // Reads yield null when the key's value is not a string.
        get { return (_dict["savekey"] as string); }
        set { _dict["savekey"] = value; }
    }

    public int ID {
        get { return SSTools.GetDictInt("id", _dict); }
        set { _dict["id"] = value; }
    }

    public string UniqueId {
        get { return (_dict["uniqueid"] as string); }
        set { _dict["uniqueid"] = value; }
    }

    public bool Saved {
        // Stored as 1 or 0; any non-zero value reads as true.
        get { return (SSTools.GetDictInt("saved", _dict) == 0) ? false : true; }
        set { _dict["saved"] = (value == true) ? 1 : 0; }
    }

    public string Name {
        get { return (_dict["name"] as string); }
        set { _dict["name"] = value; }
    }

    public string Token {
        get { return (_dict["token"] as string); }
        set { _dict["token"] = value; }
    }

    // logged stats
    public IList Stats {
        get {
            // Created on first read, so reading Stats adds a stats key to the saved dictionary.
            if(!_dict.Contains("stats")) _dict["stats"] = new List<object>();
            return _dict["stats"] as IList;
        }
        set { _dict["stats"] = value; }
    }

    // add new stats at the end, and return it to be able to add more data props
    public Stats AddStats() {
        // The returned Stats wraps the same dictionary that was appended, so data added through it
        // lands in the list.
        Dictionary<string, object> entry = new Dictionary<string, object>();

        IList list = this.Stats;
        list.Add(entry);

        return new Stats(entry);
    }

    // remove stats (if not sent successfully yet)
    public void RemoveStats(Stats s) {
        // Removal matches list entries against the dictionary that s exposes.
        if(_dict.Contains("stats")) {
            (_dict["stats"] as IList).Remove(s.Dict);
        }
    }

    // get next stats (if not sent successfully yet)
    public Stats GetNextStats() {  // always get last!
        // Entries are taken from the end, so pending stats go out newest first, and null means
        // nothing is pending.
        IList list = this.Stats;

        if(list.Count > 0) return new Stats(list[list.Count - 1] as IDictionary);

        return null;
    }
}
