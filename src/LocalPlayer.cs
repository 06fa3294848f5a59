/*
 * Keeps the single player state: settings, XP, flags, ad readiness, pending purchases and the
 * active profile, created lazily through Instance. Save gathers this with the game data into a
 * JSON dictionary and stores it encrypted in PlayerPrefs with an MD5 serial, and Load reverses the
 * steps, refusing data whose hash does not match. Server saves come in through LoadServerSave with
 * their own checksum, and both load paths end in LoadFromString, which restores fields and then
 * recomputes achievement progress from vehicle XP. Ad callbacks from StaticInterop set the ready
 * flags that the show methods check.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Text;
using System.IO;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;
using MiniJSONSS;

public class LocalPlayer {
    public int VehicleID = 0;  // using last
    public int PhotoCount = 0;
    public int Flags = 0;  // internal flags
    public bool Rated = false;
    public int DriveCam = 0;
    public string SaveGameVersion;  // version of the game when save game was created
    public PTSQuality GameQuality;
    public GearboxType Gearbox;

    /// <summary>
    /// Holds XP times 31; the XP property converts both ways, so XP 5 is kept as 155 and reads back
    /// as 5.
    /// </summary>
    int _xp = 0;

    public bool SaveGameLoaded = false;
    public MenuMode MenuMode;
    public MissionData ActiveMission;

    public bool RealGameplay = false;  // used to record missions

    public bool Services = false;  // true if Google Play Game Services initialized (Android only)
    internal bool ServiceInitializeCompleted;

    public float SoundFxVolume = 0.4f;
    public float MusicVolume = 0.4f;
    public bool Traffic = true;
    public float SSensitivity = 1.0f;  // steering sensitivity
    public bool Weather = true;
    public string LCDLong = "JALLEREL PTS 1.32!";
    public string LCDShort = "132";
    public InputMode InputMode = InputMode.eTilt;

    public bool MainAdReady = false;
    public bool BannerAdReady = false;
    public int AdConf = 1;  // for v341+ AdsConfiguration serialized into Flags:  1 = Ads OFF; 2 = Ads New User ON; 3 = Ads OLD User ON;
    public bool LoadAdOnLevelLoad = false;

    protected Profile _activeProfile;
    protected List<Product> _purchases = new List<Product>();


    protected AdOffers _ado;

    /// <summary>
    /// Per-key XP earned from ad offers, saved under ADXP only when not empty.
    /// </summary>
    protected Dictionary<string, int> _adxp = new Dictionary<string, int>();  // earned XP in Ad Offers


    static LocalPlayer _instance = null;

    /// <summary>
    /// Each new player starts with an offline id-0 profile and listens for native ad events from
    /// then on.
    /// </summary>
    private LocalPlayer() {
        _activeProfile = CreateNewProfile();

        StaticInterop._onMainAdReady += OnMainAdReady;
        StaticInterop._onBannerAdReady += OnBannerAdReady;
        StaticInterop._onMainAdClosed += OnMainAdClosed;

        _ado = new IronSourceAd();
    }

    public int XP {
        get {
            return _xp/31;
        }
        set { _xp = value*31; }
    }

    public AdOffers AdOffers {
        get { return _ado; }
    }

    public int GetAdXP(string key) {
        // Unknown keys give 0; SetAdXP overwrites an existing key or adds a new one.
        if(_adxp.ContainsKey(key)) return SSTools.GetDictInt(key, _adxp);
        return 0;
    }

    public void SetAdXP(string key, int value) {
        if(_adxp.ContainsKey(key)) _adxp[key] = value;
        else _adxp.Add(key, value);
    }

    public static LocalPlayer Instance() {
        if(_instance == null) {
            _instance = new LocalPlayer();
            if(Advertisement.isSupported) Debug.Log("UnityAds Supported");
        }
        return _instance;
    }

    /// <summary>
    /// Placeholder profile named Offline Driver with ID 0 and an empty token; ID 0 counts as
    /// unregistered, e.g. the leaderboard's Show Me needs an ID above 0.
    /// </summary>
    public Profile CreateNewProfile() {
        Dictionary<string, object> cols = new Dictionary<string, object>();
        cols.Add("name", "Offline Driver");
        cols.Add("id", 0);
        cols.Add("token", string.Empty);

        return new Profile(cols);
    }

    void OnMainAdClosed() {
        // Each main ad is destroyed after it closes, so LoadMainAd must run again before
        // ShowMainAd has anything to show.
        StaticInterop.CallDestroyMainAd();  // new ad for each show

        MainAdReady = false;
    }

    void OnMainAdReady() {
        MainAdReady = true;
    }

    void OnBannerAdReady() {
        BannerAdReady = true;
        StaticInterop.CallHideBannerAd();  // show it later if needed
    }

    public void LoadMainAd() {
        StaticInterop.CallLoadMainAd();
    }

    public void LoadBannerAd() {
        StaticInterop.CallLoadBannerAd();
    }

    public void DestroyAds() {
        StaticInterop.CallDestroyMainAd();
        StaticInterop.CallDestroyBannerAd();
    }

    /// <summary>
    /// Does nothing unless an ad is loaded and show is true; unlike the banner, show false hides
    /// nothing.
    /// </summary>
    public void ShowMainAd(bool show = true) {
        if(MainAdReady) if(show) StaticInterop.CallShowMainAd();
    }

    public void ShowBannerAd(bool show = true) {
        if(BannerAdReady) {
            if(show) StaticInterop.CallShowBannerAd();
            else StaticInterop.CallHideBannerAd();
        }
    }

    public Profile ActiveProfile {
        get { return _activeProfile; }
        set { _activeProfile = value; }
    }

    /// <summary>
    /// Booleans are written as 1 or 0, and optional keys appear only when they differ from defaults
    /// (non-empty LCD texts, sensitivity other than 1, weather off, some ad XP), matching the
    /// ContainsKey checks in LoadFromString.
    /// </summary>
    Dictionary<string, object> PrepareSaveData(GameDataProperties gdp) {
        Dictionary<string, object> saveData = new Dictionary<string, object>();
        saveData.Add("Version", PTSGlobals.VERSION);
        saveData.Add("MusicVolume", MusicVolume);
        saveData.Add("SoundFxVolume", SoundFxVolume);
        saveData.Add("VehicleID", VehicleID);
        saveData.Add("PhotoCount", PhotoCount);
        saveData.Add("InputMode", (int)InputMode);
        saveData.Add("Gearbox", (int)Gearbox);
        saveData.Add("Quality", (int)GameQuality);
        saveData.Add("XP", XP);
        saveData.Add("Flags", Flags);
        saveData.Add("Rated", Rated ? 1 : 0);
        saveData.Add("DriveCam", DriveCam);
        saveData.Add("Traffic", Traffic ? 1 : 0);
        if(!string.IsNullOrEmpty(LCDLong)) saveData.Add("LCDLong", LCDLong);
        if(!string.IsNullOrEmpty(LCDShort)) saveData.Add("LCDShort", LCDShort);
        if(SSensitivity != 1.0f) saveData.Add("SSensitivity", SSensitivity);
        if(!Weather) saveData.Add("Weather", 0);
        if(_adxp.Count > 0) saveData.Add("ADXP", _adxp);

        saveData.Add("Achievements", AchievementManager.Instance.Serialize());
        // The profile's own dictionary goes in, so current fields such as UniqueId and SaveKey are
        // saved with it.
        saveData.Add("Profile", _activeProfile.Dict);
        saveData.Add("GameData", gdp.Data);

        return saveData;
    }

    /// <summary>
    /// Steps: serialize to JSON, take its MD5 as the serial, then encrypt with SS plus the
    /// profile's unique id, or SS plus the device identifier when that id is empty. The MD5 bytes
    /// are passed to Encrypt too, and Load rebuilds them from the stored serial.
    /// </summary>
    public void Save(GameDataProperties gdp) {
        Dictionary<string, object> saveData = PrepareSaveData(gdp);
        string s = Json.Serialize(saveData);

        byte[] bytes = SSTools.GetMD5(s);
        string serial = SSTools.GetBase64(bytes);

        if(String.IsNullOrEmpty(ActiveProfile.UniqueId)) {
            s = SSTools.Encrypt(s, "SS" + SystemInfo.deviceUniqueIdentifier, bytes);
        }
        else {
            s = SSTools.Encrypt(s, "SS" + ActiveProfile.UniqueId, bytes);
        }

        // A failed encryption leaves the previous save in PlayerPrefs unchanged.
        if(s == null) return;

        PlayerPrefs.SetString("save", s);
        PlayerPrefs.SetString("serial", serial);
        // The unique id is stored so Load can rebuild the same key string.
        PlayerPrefs.SetString("uniqueid", ActiveProfile.UniqueId);
        PlayerPrefs.Save();
    }

    public bool Load(GameDataProperties gdp) {
        if(!PlayerPrefs.HasKey("save")) return false;  // nothing to load

        string s = PlayerPrefs.GetString("save");
        string serial = PlayerPrefs.GetString("serial");
        string uid = PlayerPrefs.GetString("uniqueid");

        // Without a serial the data can neither be decrypted nor checked.
        if(serial.Length == 0) return false;

        if(String.IsNullOrEmpty(uid)) {
            s = SSTools.Decrypt(s, "SS" + SystemInfo.deviceUniqueIdentifier, SSTools.GetBytes(serial));
        }
        else {
            s = SSTools.Decrypt(s, "SS" + uid, SSTools.GetBytes(serial));
        }
        if(s == null) return false;  // decryption error

        // Hashing the decrypted text with the same MD5 and Base64 steps as Save must reproduce the
        // stored serial.
        byte[] bytes = SSTools.GetMD5(s);
        string check = SSTools.GetBase64(bytes);

        if(check != serial) return false;  // save was maliciously altered! only works on the CURRENT save

        return LoadFromString(s, gdp);
    }

    public bool LoadServerSave(IDictionary data, GameDataProperties gdp, string offset) {
        // Server saves pass through a byte conversion to UTF-8 text and are checked against a
        // serial of MD5 over offset, SS, the save and offset again, the form GetSaveSerial builds
        // with key SS.
        string save = data["save"] as string;
        if(!string.IsNullOrEmpty(save)) {
            string saveKey = data["savekey"] as string;
            string serial = data["ss"] as string;
            byte[] bytes = SSTools.GetBytes(save);
            save = Encoding.UTF8.GetString(bytes, 0, bytes.Length);
            string check = SSTools.GetBase64(SSTools.GetMD5(offset + "SS" + save + offset));
            if(check == serial) {
                // SaveKey is set on the profile active before loading; if the save holds a Profile
                // entry, LoadFromString then replaces that profile.
                ActiveProfile.SaveKey = saveKey;
                return LoadFromString(save, gdp);
            }
        }
        return false;
    }

    bool LoadFromString(string data, GameDataProperties gdp) {
        // Anything that is not a JSON object fails the load before any field changes.
        Dictionary<string, object> load = Json.Deserialize(data) as Dictionary<string, object>;
        if(load == null) return false;

        SaveGameVersion = SSTools.GetDictString("Version", load);
        MusicVolume = SSTools.GetDictFloat("MusicVolume", load);
        SoundFxVolume = SSTools.GetDictFloat("SoundFxVolume", load);
        VehicleID = SSTools.GetDictInt("VehicleID", load);
        PhotoCount = SSTools.GetDictInt("PhotoCount", load);
        this.InputMode = (InputMode)SSTools.GetDictInt("InputMode", load);
        GameQuality = (PTSQuality)SSTools.GetDictInt("Quality", load);
        XP = SSTools.GetDictInt("XP", load);
        Flags  = SSTools.GetDictInt("Flags", load);
        int rated = SSTools.GetDictInt("Rated", load);
        Rated = rated == 1 ? true : false;
        if(load.ContainsKey("Traffic")) {
            rated = SSTools.GetDictInt("Traffic", load);
            Traffic = rated == 1 ? true : false;
        }
        // Older saves kept a Camera value: 2 maps to DriveCam 0 and any other positive value to 1;
        // a DriveCam key, when present, overrides it.
        int cam = SSTools.GetDictInt("Camera", load);  // old version
        if(cam > 0) DriveCam = (cam == 2) ? 0 : 1;
        if(load.ContainsKey("DriveCam")) DriveCam = SSTools.GetDictInt("DriveCam", load);
        // Saves without a Gearbox key get eNone rather than keeping the current gearbox.
        if(load.ContainsKey("Gearbox")) Gearbox = (GearboxType)SSTools.GetDictInt("Gearbox", load);
        else Gearbox = GearboxType.eNone;
        if(load.ContainsKey("SSensitivity")) SSensitivity = SSTools.GetDictFloat("SSensitivity", load);
        if(load.ContainsKey("Weather")) Weather = SSTools.GetDictBool("Weather", load);
        if(load.ContainsKey("LCDLong")) LCDLong = SSTools.GetDictString("LCDLong", load);
        if(load.ContainsKey("LCDShort")) LCDShort = SSTools.GetDictString("LCDShort", load);
        // ADXP replaces the in-memory table entirely, with keys read as strings.
        if(load.ContainsKey("ADXP")) {
            IDictionary xp = load["ADXP"] as IDictionary;
            _adxp.Clear();
            foreach(object key in xp.Keys) {
                int value = SSTools.GetDictInt(key as string, xp);
                _adxp.Add(key as string, value);
            }
        }

        // transition from old ad-offers
        int tjxp = SSTools.GetDictInt("TJXP", load);
        // Runs after ADXP, so a positive TJXP overwrites any TJ entry loaded there.
        if(tjxp > 0) SetAdXP("TJ", tjxp);

        if(load.ContainsKey("Achievements")) {
            AchievementManager.Instance.DeSerialize(load["Achievements"] as IDictionary);
        }

        if(load.ContainsKey("Profile")) {
            _activeProfile = new Profile(load["Profile"] as IDictionary);
        }

        if(load.ContainsKey("GameData")) {
            gdp.Data = load["GameData"];
        }

        // Achievement progress is rebuilt from the loaded values on every successful parse.
        AchievementManager.Instance.SetProgress("xp", XP);

        int count = 0;
        int articulatedXP = 0;
        int biarticulatedXP = 0;
        // count tallies vehicles with any XP, and all_vehicles is set when it equals the vehicle
        // count; vehicles 13, 16, 30 and 25 are summed into articulated_xp and vehicle 42 into
        // biarticulated_xp.
        for(int i = 0; i < gdp.Vehicles.Length; i++) {  // init vehicle locks
            if(gdp.Vehicles[i].XP > 0) count++;
            if(gdp.Vehicles[i].ID == 13 || gdp.Vehicles[i].ID == 16 || gdp.Vehicles[i].ID == 30 || gdp.Vehicles[i].ID == 25) {
                articulatedXP+=gdp.Vehicles[i].XP;
            }
            if(gdp.Vehicles[i].ID == 42) {
                biarticulatedXP+=gdp.Vehicles[i].XP;
            }

            if(gdp.Vehicles[i].ID == 1 && gdp.Vehicles[i].XP > 0) AchievementManager.Instance.SetProgress("oldtaxi_xp", gdp.Vehicles[i].XP);
            if(gdp.Vehicles[i].ID == 9 && gdp.Vehicles[i].XP > 0) AchievementManager.Instance.SetProgress("gazoon_xp", gdp.Vehicles[i].XP);
            if(gdp.Vehicles[i].ID == 18 && gdp.Vehicles[i].XP > 0) AchievementManager.Instance.SetProgress("electric_xp", gdp.Vehicles[i].XP);
        }
        if(count == gdp.Vehicles.Length) AchievementManager.Instance.SetProgress("all_vehicles", true);
        if(articulatedXP > 0) AchievementManager.Instance.SetProgress("articulated_xp", articulatedXP);
        if(biarticulatedXP > 0) AchievementManager.Instance.SetProgress("biarticulated_xp", biarticulatedXP);

        return true;
    }

    public string GetSaveForServer(GameDataProperties gdp) {
        Dictionary<string, object> saveData = PrepareSaveData(gdp);
        // Only this new dictionary drops Profile; the profile's own dictionary keeps its entries.
        if(saveData.ContainsKey("Profile")) saveData.Remove("Profile");  // we set it only from server!!!

        return Json.Serialize(saveData);
    }

    /// <summary>
    /// Clears identity and progress but not settings such as Traffic or the LCD texts; level 0 of
    /// each vehicle reopens at mission 0, other levels go back to locked at -1, and the result is
    /// saved. With UniqueId now empty, that save uses the device-based key.
    /// </summary>
    public void InitializeProfile(GameDataProperties gdp) {
        _activeProfile.ID = 0;
        _activeProfile.UniqueId = string.Empty;
        _activeProfile.SaveKey = null;
        _activeProfile.Token = string.Empty;
        _activeProfile.Saved = false;

        XP = 0;
        Flags = 0;
        VehicleID = 0;
        MusicVolume = 0.4f;
        SoundFxVolume = 0.4f;
        PhotoCount = 0;
        DriveCam = 0;

        foreach(VehicleProperties v in gdp.Vehicles) {
            v.XP = 0;
            v.ActiveLevel = 0;
            v.ActivePaint = 0;

            foreach(UpgradeProperties u in v.Upgrades) {
                u.Active = false;
            }

            foreach(LevelProperties l in v.Levels) {
                l.ActiveMission = 0;
                if(l.LevelID == 0) l.MaxMission = 0;  // unlock first level
                else l.MaxMission = -1;
            }
        }

        Save(gdp);
    }

    /// <summary>
    /// Same serial form that LoadServerSave checks: GetSaveSerial(save, "SS", offset) equals its
    /// check value.
    /// </summary>
    public static string GetSaveSerial(string s, string key, string offset) {
        byte[] bytes = SSTools.GetMD5(offset + key + s + offset);
        string serial = SSTools.GetBase64(bytes);

        return serial;
    }

    public bool SavePhoto(byte[] data, GameDataProperties gdp) {
        try {
            // FIRST, WE HAVE TO GET NUMBER OF PHOTOS IF THIS IS THE FIRST TIME
            // THIS IS NOT A PART OF THE STATE LOADING TO SAVE TIME AND TO AVOID LOADING FILE DATA ERRORS
            if(PhotoCount == 0) {
                // Counting existing PTS_*.jpg files on first use supplies the next index, e.g.
                // files PTS_0 to PTS_2 make this photo PTS_3.jpg.
                DirectoryInfo di = new DirectoryInfo(Application.persistentDataPath);
                PhotoCount = di.GetFiles("PTS_*.jpg", SearchOption.TopDirectoryOnly).Length;
            }

            // THEN SAVE PHOTO USING NEXT INDEX
            string fileName = "/PTS_" + PhotoCount + ".jpg";
            UnifiedIO.File.WriteBytes(fileName, data);
            Debug.Log(string.Format("Photo to: {0}", fileName));

            PhotoCount++;
            // The new count is saved at once so the next photo gets a fresh index.
            Save(gdp);

            return true;
        }
        catch(Exception) {
            // Any exception, from counting, writing or saving, returns false; PhotoCount advances
            // only after the write succeeded.
            return false;
        }
    }

    /// <summary>
    /// Pending purchases form a queue under a lock: GetPurchase peeks at the oldest without
    /// removing it, so the caller must call RemovePurchase once it is handled.
    /// </summary>
    public Product GetPurchase() {
        Product p = null;
        lock(_purchases) {
            if(_purchases.Count > 0) p = _purchases[0];
        }

        return p;
    }

    public void RemovePurchase(Product p) {
        lock(_purchases) {
            _purchases.Remove(p);
        }
    }

    public void AddPurchase(Product p) {
        lock(_purchases) {
            _purchases.Add(p);
        }
    }

    /// <summary>
    /// Ads run only while no flag bit is set; bit value 8 marks double XP, so Flags 9 means no ads
    /// and double XP.
    /// </summary>
    public bool IsAds() {
        return Flags == 0;
    }

    public bool IsDoubleXP() {
        return (Flags & 8) > 0;
    }
}
