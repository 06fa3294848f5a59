using UnityEngine;
using UnityEngine.Purchasing;

/// <summary>
/// Starts the store; once it answers the biller is ready, and each product it delivers is queued
/// in the player's purchases for the game to grant.
/// </summary>
public class IAPManager : IStoreListener {
    static IAPManager _instance;

    LocalPlayer _local;

    public static IAPManager Instance {
        get {
            if (_instance == null) _instance = new IAPManager();
            return _instance;
        }
    }

    public void Initialize(LocalPlayer local) {
        _local = local;
        UnityPurchasing.Initialize(this);
    }

    public void OnInitialized() {
        PTSGlobals.BillerReady = true;
        Debug.Log("Biller ready");
    }

    public void ProcessPurchase(Product product) {
        _local.AddPurchase(product);
    }
}
