using System.Collections;

/// <summary>
/// One logged run's stats, kept as a dictionary in the profile's stats list.
/// </summary>
public class Stats {
    IDictionary _dict;

    public Stats(IDictionary dict) {
        this._dict = dict;
    }

    public IDictionary Dict {
        get { return _dict; }
    }
}
