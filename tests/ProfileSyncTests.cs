/*
 * Checks the change-name and select-save sheets against a local GameServer that shares the Offset
 * string with the client. Post acts as another player's client: it sends form fields to the server
 * and parses the JSON reply. OtherProfile uses it to register profiles on devices and upload a
 * signed save for them. SaveProfile types a name and password, taps save, and waits until the
 * button is enabled again, which marks the end of the request. The tests cover registration and
 * upload, renaming, name length, names already taken, running out of devices, and loading or
 * uploading the server save from SelectSaveSheet.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using MiniJSONSS;
using UnityEngine;
using Xunit;

public class ProfileSyncTests : IDisposable {
    /// <summary>
    /// The same Offset string goes to the server, the scene and GetSaveSerial, so serials computed
    /// here match the ones the client and server compute.
    /// </summary>
    const string Offset = "test-offset";
    readonly GameServer _server = new GameServer(0, Offset, 2);
    readonly MenuScene _scene;
    readonly ChangeNameSheet _sheet;
    readonly LocalPlayer _local;

    public ProfileSyncTests() {
        TestHost.Start();
        _scene = new MenuScene(_server.Url, Offset);
        _sheet = _scene.Sheet<ChangeNameSheet>();
        _scene.Show(_sheet);
        _local = LocalPlayer.Instance();
    }

    public void Dispose() {
        _server.Dispose();
    }

    /// <summary>Another player's client, talking to the server directly.</summary>
    public static IDictionary Post(GameServer server, string path, params string[] fields) {
        Dictionary<string, string> form = new Dictionary<string, string>();
        // Fields alternate key and value; an odd count makes fields[i + 1] throw, and a repeated
        // key keeps its last value.
        for (int i = 0; i < fields.Length; i += 2) form[fields[i]] = fields[i + 1];
        using (HttpClient http = new HttpClient()) {
            // Blocks on Result, so the call returns only after the server has answered.
            HttpResponseMessage reply = http.PostAsync(server.Url + path, new FormUrlEncodedContent(form)).Result;
            return (IDictionary)Json.Deserialize(reply.Content.ReadAsStringAsync().Result);
        }
    }

    IDictionary Post(string path, params string[] fields) {
        return Post(_server, path, fields);
    }

    /// <summary>A profile of another player with a password, its devices and a stored save.</summary>
    IDictionary OtherProfile(string name, string password, string save, params string[] devices) {
        IDictionary p = null;
        // For each device, a blank registration gets a fresh id, which then logs in with the name,
        // password and device; p keeps the last reply, so at least one device is needed before p
        // is read below.
        foreach (string device in devices) {
            string id = Post("/ptsauth/save/", "uniqueid", "")["id"].ToString();
            p = Post("/ptsauth/save/", "id", id, "name", name, "password", password, "device", device);
        }
        string key = (string)p["savekey"];
        // The save is uploaded with a serial built from the savekey in the last login reply and
        // Offset.
        Post("/ptsauth/putsave/", "id", p["id"].ToString(), "save", save, "ss", LocalPlayer.GetSaveSerial(save, key, Offset));
        return p;
    }

    void SaveProfile(string name, string password = "") {
        _sheet.ProfileName.value = name;
        _sheet.Password.value = password;
        Host.Tap(_sheet.SaveBtn);
        _scene.StepUntil(() => _sheet.SaveBtn.isEnabled);
    }

    [Fact]
    public void FirstSaveRegistersAndUploadsThenRenameIsStored() {
        _sheet.ProfileName.value = "Al";
        Host.Tap(_sheet.SaveBtn);
        // A name shorter than three characters is rejected at once, without a request.
        Assert.Equal("Profile name must be at least 3 characters!", _scene.Menu.Manager.Notification.Label.text);

        _local.XP = 42;
        _sheet.ProfileName.value = "Bob";
        _sheet.Password.value = "secret";
        Host.Tap(_sheet.SaveBtn);
        // The button stays disabled while the request is in flight.
        Assert.False(_sheet.SaveBtn.isEnabled);
        _scene.StepUntil(() => _scene.Seen.Contains("连接服务!"));
        Assert.Contains("Success!", _scene.Seen);
        Assert.True(_sheet.SaveBtn.isEnabled);
        Assert.Equal(1, _local.ActiveProfile.ID);
        Assert.Equal("Bob", _local.ActiveProfile.Name);
        Assert.True(_local.ActiveProfile.Saved);

        // The upload is the one the server hands to whoever logs in with the first save's password.
        SaveProfile("Bobby");
        Assert.Equal("Bobby", _local.ActiveProfile.Name);
        // A second client registers and logs in as Bobby with the first password on a new device;
        // the reply carries the uploaded save in Base64 with its serial.
        IDictionary other = Post("/ptsauth/save/", "uniqueid", "");
        IDictionary login = Post("/ptsauth/save/", "id", other["id"].ToString(), "name", "Bobby", "password", "secret", "device", "d9");
        string save = Encoding.UTF8.GetString(Convert.FromBase64String((string)login["save"]));
        Assert.Equal(42L, ((IDictionary)Json.Deserialize(save))["XP"]);
        Assert.Equal(LocalPlayer.GetSaveSerial(save, "SS", Offset), login["ss"]);
    }

    [Fact]
    public void TakenNamesNeedTheirPasswordAndAFreeDevice() {
        // Dave is registered on two devices, and the test expects no device to be free for this
        // client when it logs in as Dave.
        OtherProfile("Carol", "pw", "{\"XP\":777}", "d1");
        OtherProfile("Dave", "pw", "{\"XP\":5}", "d1", "d2");
        SaveProfile("Bob");
        int own = _local.ActiveProfile.ID;

        // A taken name without its password is refused, and the local name stays Bob.
        SaveProfile("Carol");
        Assert.Contains("Sorry 'Carol' is taken!", _scene.Seen);
        Assert.Equal("Bob", _local.ActiveProfile.Name);

        SaveProfile("Carol", "wrong");
        Assert.Contains("Profile not available!", _scene.Seen);
        SaveProfile("Dave", "pw");
        Assert.Contains("No free devices for that profile!", _scene.Seen);
        // Failed attempts leave the profile ID the first save gave.
        Assert.Equal(own, _local.ActiveProfile.ID);

        // With the right password, Carol's server save replaces local progress, giving XP 777.
        SaveProfile("Carol", "pw");
        Assert.Contains("Server save game loaded!", _scene.Seen);
        Assert.Equal("Carol", _local.ActiveProfile.Name);
        Assert.Equal(777, _local.XP);
    }

    [Fact]
    public void SelectSaveLoadsServerSaveOrUploadsLocalOne() {
        SelectSaveSheet select = _scene.Sheet<SelectSaveSheet>();
        IDictionary carol = OtherProfile("Carol", "pw", "{\"XP\":777}", "d1");
        IDictionary reply = Post("/ptsauth/save/", "id", carol["id"].ToString(), "name", "Carol", "password", "pw", "device", "d1");

        // A copy of the real reply with its serial replaced is refused; the unaltered reply then
        // loads.
        Dictionary<string, object> forged = new Dictionary<string, object>((IDictionary<string, object>)reply);
        forged["ss"] = "forged";
        select.Save = forged;
        select.OnNextButton();
        select.Save = reply;
        select.OnNextButton();
        _scene.StepUntil(() => true);
        Assert.Equal(new List<string> { "Unable to load server save game!", "Server save game loaded!" }, _scene.Seen);
        Assert.Equal(777, _local.XP);

        // Uploading under an id the server does not know gets the not-available message; under
        // Carol's id with a stale savekey the upload is refused as if another player were playing.
        _local.ActiveProfile.ID = 99;
        select.OnPrevButton();
        _scene.StepUntil(() => _scene.Seen.Contains("Server save game not available!"));
        _local.ActiveProfile.ID = Convert.ToInt32(carol["id"]);
        forged["savekey"] = "stale";
        select.Save = forged;
        select.OnPrevButton();
        _scene.StepUntil(() => _scene.Seen.Contains("Unable to save, other player playing?"));

        _local.XP = 900;
        select.Save = reply;
        // The second Prev follows the first without waiting, and the server is expected to end up
        // holding the XP of 900.
        select.OnPrevButton();
        select.OnPrevButton();
        _scene.StepUntil(() => _scene.Seen.Contains("连接服务!"));
        IDictionary after = Post("/ptsauth/save/", "id", carol["id"].ToString(), "name", "Carol", "password", "pw", "device", "d1");
        string save = Encoding.UTF8.GetString(Convert.FromBase64String((string)after["save"]));
        Assert.Equal(900L, ((IDictionary)Json.Deserialize(save))["XP"]);
    }
}
