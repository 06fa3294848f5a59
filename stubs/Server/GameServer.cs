// Stand-in for the game's server: player profiles (name, password, devices) and their saves, and
// the leaderboards, served as JSON over HTTP on 127.0.0.1. The port, the save serial's salt
// (offset) and the number of devices a profile may have are settings. Profiles are kept in
// memory; a board's rows are set by whoever starts the server (a data file, a test).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using System.Web;

public class GameServer : IDisposable {
    class Profile {
        public int Id;
        public string UniqueId;
        public string Token;
        public string Name;
        public string Password;
        public string SaveKey;
        public string Save;
        public List<string> Devices = new List<string>();
    }

    readonly HttpListener _listener = new HttpListener();
    readonly string _offset;
    readonly int _deviceSlots;
    readonly List<Profile> _profiles = new List<Profile>();
    readonly Dictionary<string, List<KeyValuePair<string, long>>> _boards = new Dictionary<string, List<KeyValuePair<string, long>>>();

    public string Url { get; }

    /// <summary>Port 0 picks a free port.</summary>
    public GameServer(int port, string offset, int deviceSlots = 3) {
        if (port == 0) {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
        }
        _offset = offset;
        _deviceSlots = deviceSlots;
        Url = "http://127.0.0.1:" + port;
        _listener.Prefixes.Add(Url + "/");
        _listener.Start();
        Task.Run(Serve);
    }

    public void Dispose() {
        _listener.Close();
    }

    async Task Serve() {
        while (_listener.IsListening) {
            HttpListenerContext context;
            try {
                context = await _listener.GetContextAsync();
            }
            catch (Exception) {
                return;
            }
            Reply(context);
        }
    }

    void Reply(HttpListenerContext context) {
        Dictionary<string, object> reply;
        string body = new StreamReader(context.Request.InputStream).ReadToEnd();
        NameValueCollection form = HttpUtility.ParseQueryString(body);
        lock (_profiles) {
            switch (context.Request.Url.AbsolutePath) {
                case "/ptsauth/save/": reply = SaveProfile(form); break;
                case "/ptsauth/putsave/": reply = PutSave(form); break;
                default: reply = Board(context.Request.Url.AbsolutePath.Trim('/')); break;
            }
        }
        byte[] bytes = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(reply));
        context.Response.ContentType = "application/json";
        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
        context.Response.Close();
    }

    /// <summary>The board's rows (name, value), kept best first.</summary>
    public void SetBoard(string board, IEnumerable<KeyValuePair<string, long>> rows) {
        lock (_profiles) {
            List<KeyValuePair<string, long>> list = new List<KeyValuePair<string, long>>(rows);
            list.Sort((a, b) => b.Value.CompareTo(a.Value));
            _boards[board] = list;
        }
    }

    /// <summary>
    /// "board/from-count": that many rows from rank index from. "board/id": 24 rows around that
    /// profile's row, with the rank index of the first as "offset".
    /// </summary>
    Dictionary<string, object> Board(string path) {
        int slash = path.LastIndexOf('/');
        List<KeyValuePair<string, long>> rows;
        if (slash < 0 || !_boards.TryGetValue(path.Substring(0, slash), out rows)) return new Dictionary<string, object> { { "error", "errNotAvailable" } };
        string[] range = path.Substring(slash + 1).Split('-');
        int from, count = 24;
        if (range.Length == 2) {
            from = int.Parse(range[0]);
            count = int.Parse(range[1]);
        }
        else {
            Profile p = Find(range[0]);
            int rank = p == null ? -1 : rows.FindIndex(r => r.Key == p.Name);
            if (rank < 0) return new Dictionary<string, object> { { "error", "errNotAvailable" } };
            from = Math.Max(0, rank - count / 2);
        }
        List<object[]> data = new List<object[]>();
        for (int i = from; i < Math.Min(rows.Count, from + count); i++) data.Add(new object[] { rows[i].Key, rows[i].Value });
        return new Dictionary<string, object> { { "data", data }, { "offset", from } };
    }

    Profile Find(string id) {
        return _profiles.Find(p => p.Id.ToString() == id);
    }

    /// <summary>
    /// Without an id a new profile is made first. Then a free name renames the profile (a password
    /// sent with it becomes its own); another profile's name brings that profile in when the
    /// password is its own and a device slot is free.
    /// </summary>
    Dictionary<string, object> SaveProfile(NameValueCollection form) {
        string id = form["id"];
        if (string.IsNullOrEmpty(id) || id == "0") {
            Profile p = new Profile {
                Id = _profiles.Count + 1,
                UniqueId = Guid.NewGuid().ToString("N"),
                Token = Guid.NewGuid().ToString("N"),
                SaveKey = Convert.ToHexString(RandomNumberGenerator.GetBytes(8))
            };
            p.Name = "Driver" + p.Id;
            _profiles.Add(p);
            id = p.Id.ToString();
        }

        Profile own = Find(id);
        if (own == null) return new Dictionary<string, object> { { "error", "errNotAvailable" } };
        string name = string.IsNullOrEmpty(form["name"]) ? own.Name : form["name"];
        string password = form["password"];
        string device = form["device"] ?? string.Empty;
        Profile holder = _profiles.Find(p => p.Name == name);

        if (holder == null || holder == own) {
            own.Name = name;
            if (!string.IsNullOrEmpty(password)) {
                own.Password = password;
                if (!own.Devices.Contains(device)) own.Devices.Add(device);
            }
            return Answer(own, null);
        }
        if (string.IsNullOrEmpty(password)) return Answer(own, "errNameNotAvailable");
        if (holder.Password != password) return Answer(own, "errNoAccess");
        if (!holder.Devices.Contains(device)) {
            if (holder.Devices.Count >= _deviceSlots) return Answer(own, "errNoDeviceSlots");
            holder.Devices.Add(device);
        }
        return Answer(holder, null);
    }

    Dictionary<string, object> PutSave(NameValueCollection form) {
        Profile p = Find(form["id"]);
        if (p == null) return new Dictionary<string, object> { { "error", "errNotAvailable" } };
        string save = form["save"] ?? string.Empty;
        if (form["ss"] != Serial(save, p.SaveKey)) return new Dictionary<string, object> { { "error", "errSaveSerial" } };
        p.Save = save;
        return new Dictionary<string, object> { { "id", p.Id } };
    }

    /// <summary>The profile's fields; on success also its save key and, when stored, its save signed with "SS".</summary>
    Dictionary<string, object> Answer(Profile p, string error) {
        Dictionary<string, object> reply = new Dictionary<string, object> {
            { "id", p.Id }, { "name", p.Name }, { "uniqueid", p.UniqueId }, { "token", p.Token }
        };
        if (error != null) {
            reply.Add("error", error);
            return reply;
        }
        reply.Add("savekey", p.SaveKey);
        if (p.Save != null) {
            reply.Add("save", Convert.ToBase64String(Encoding.UTF8.GetBytes(p.Save)));
            reply.Add("ss", Serial(p.Save, "SS"));
        }
        return reply;
    }

    string Serial(string save, string key) {
        return Convert.ToBase64String(MD5.HashData(Encoding.UTF8.GetBytes(_offset + key + save + _offset)));
    }
}
