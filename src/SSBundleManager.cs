using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Streams assets by name: GetAsset hands back the request at once and calls back with it, loaded,
/// in a later frame. An unloaded request is dropped, so a late load finds nothing to call back.
/// </summary>
public class SSBundleManager {
    static SSBundleManager _instance;

    HashSet<SSAssetData> _requests = new HashSet<SSAssetData>();

    public static SSBundleManager Instance {
        get {
            if (_instance == null) _instance = new SSBundleManager();
            return _instance;
        }
    }

    public SSAssetData GetAsset<T>(string asset, SSTools.CallbackArg onLoaded) where T : Object {
        SSAssetData ad = new SSAssetData();
        ad.name = asset;
        _requests.Add(ad);
        vp_Timer.In(0f, delegate() {
            if (!_requests.Contains(ad)) return;
            ad.asset = Resources.Load<T>(asset);
            if (onLoaded != null) onLoaded(ad);
        });
        return ad;
    }

    public void Unload(SSAssetData ad) {
        if (ad == null) return;
        _requests.Remove(ad);
        ad.asset = null;
    }
}
