/*
 * Runs each request on a worker task and returns its reply to the callback from Update on the main
 * thread. Posts and queries both encode their parameters with Form and dispatch through Send. Send
 * parses the body as a JSON object and wraps it, or the failure, in an APIResponse that carries
 * the caller's context. The worker and Update share _replies, and each side takes its lock before
 * touching it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using System.Threading.Tasks;
using MiniJSONSS;
using UnityEngine;

/// <summary>
/// Client of the game server at ServerURL: requests go out as form posts (SendRequest,
/// PostRequest) or queries (SendDuxRequest); each reply comes back to its callback on the main
/// thread, in a later frame.
/// </summary>
public class APIManager : MonoBehaviour {
    public delegate void _ResponseCallback(APIResponse r);

    public string ServerURL;     // settings: the game server's base URL
    public string SerialOffset;  // settings: the save serial's salt, shared with the server

    /// <summary>
    /// One client is shared by every instance; a request that takes longer than 20 s throws and is
    /// reported through the catch below.
    /// </summary>
    static HttpClient _http = new HttpClient { Timeout = TimeSpan.FromSeconds(20) };

    Queue<KeyValuePair<_ResponseCallback, APIResponse>> _replies = new Queue<KeyValuePair<_ResponseCallback, APIResponse>>();

    public string Offset {
        get { return SerialOffset; }
    }

    public void SendRequest(string url, Dictionary<string, object> parameters, _ResponseCallback callback, object context) {
        Send(new HttpRequestMessage(HttpMethod.Post, ServerURL + url) { Content = Form(parameters) }, callback, context);
    }

    public void PostRequest(string url, Dictionary<string, object> parameters, _ResponseCallback callback) {
        SendRequest(url, parameters, callback, null);
    }

    public void SendDuxRequest(string query, Dictionary<string, object> parameters, _ResponseCallback callback, object context) {
        string url = ServerURL + query;
        // Reading the encoded form back gives a query string, e.g. {"id": 5, "q": "a b"} becomes
        // "?id=5&q=a+b".
        if (parameters != null) url += "?" + Form(parameters).ReadAsStringAsync().Result;
        Send(new HttpRequestMessage(HttpMethod.Get, url), callback, context);
    }

    static FormUrlEncodedContent Form(Dictionary<string, object> parameters) {
        List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
        foreach (KeyValuePair<string, object> p in parameters) {
            // With the invariant culture, 1.5 is sent as "1.5" in every locale; a null value is
            // sent as an empty field.
            fields.Add(new KeyValuePair<string, string>(p.Key, Convert.ToString(p.Value, CultureInfo.InvariantCulture) ?? string.Empty));
        }
        return new FormUrlEncodedContent(fields);
    }

    void Send(HttpRequestMessage request, _ResponseCallback callback, object context) {
        Task.Run(async () => {
            APIResponse r;
            try {
                using (HttpResponseMessage reply = await _http.SendAsync(request)) {
                    IDictionary dict = Json.Deserialize(await reply.Content.ReadAsStringAsync()) as IDictionary;
                    string error = null;
                    // A body that is not a JSON object becomes an error naming the status. A JSON
                    // object is accepted whatever the status, and its "error" field decides.
                    if (dict == null) error = "Invalid reply from the server (HTTP " + (int)reply.StatusCode + ")";
                    r = new APIResponse(dict, context, error);
                }
            }
            catch (Exception e) {
                r = new APIResponse(null, context, "Unable to reach the server: " + e.Message);
            }
            lock (_replies) {
                _replies.Enqueue(new KeyValuePair<_ResponseCallback, APIResponse>(callback, r));
            }
        });
    }

    void Update() {
        while (true) {
            KeyValuePair<_ResponseCallback, APIResponse> reply;
            lock (_replies) {
                // Only the dequeue is locked, so workers can keep enqueuing while a callback runs.
                // Replies that arrive during this loop are handled in the same frame.
                if (_replies.Count == 0) return;
                reply = _replies.Dequeue();
            }
            // A reply sent without a callback is dropped.
            if (reply.Key != null) reply.Key(reply.Value);
        }
    }
}
