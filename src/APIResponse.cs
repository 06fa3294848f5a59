using System.Collections;
using System.Collections.Generic;

/// <summary>
/// A reply of the game server: the JSON object it sent, and the error, from the reply's "error"
/// field or from the request when it did not reach the server.
/// </summary>
public class APIResponse {
    IDictionary _dict;
    object _context;
    string _error;

    public APIResponse(IDictionary dict, object context, string error) {
        _dict = dict ?? new Dictionary<string, object>();
        _context = context;
        _error = error ?? (_dict["error"] as string);
    }

    public IDictionary Dict {
        get { return _dict; }
    }

    public object Data {
        get { return _dict["data"]; }
    }

    public object Context {
        get { return _context; }
    }

    public string Error {
        get { return _error; }
    }

    public bool IsResponseSuccess() {
        return _error == null;
    }
}
