using System.Collections;

/// <summary>
/// One logged run's stats (passengers carried, crashes), kept as a dictionary in the profile's
/// stats list.
/// </summary>
public class Stats {
    IDictionary _dict;

    public Stats(IDictionary dict) {
        this._dict = dict;
    }

    public IDictionary Dict {
        get { return _dict; }
    }

    public int BusPassengers {
        get { return SSTools.GetDictInt("BusPassengers", _dict); }
        set { _dict["BusPassengers"] = value; }
    }

    public int TaxiPassengers {
        get { return SSTools.GetDictInt("TaxiPassengers", _dict); }
        set { _dict["TaxiPassengers"] = value; }
    }

    public int CrashCount {
        get { return SSTools.GetDictInt("CrashCount", _dict); }
        set { _dict["CrashCount"] = value; }
    }
}
