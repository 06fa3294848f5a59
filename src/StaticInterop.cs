/*
 * Each Call method runs the static Java method of that name on the Java class StaticInterop
 * through a new AndroidJavaClass handle, and gets nothing back. Each On method runs whatever
 * delegate its field holds at that moment and does nothing while the field is null.
 */
using UnityEngine;

/// <summary>
/// Calls into the Android ad and store plugin. The plugin answers through OnMainAdReady,
/// OnBannerAdReady and OnMainAdClosed, which raise the matching callbacks.
/// </summary>
public static class StaticInterop {
    /// <summary>
    /// These are read only when the matching On method runs, so a callback set after the load call
    /// still fires.
    /// </summary>
    public static SSTools.Callback _onMainAdReady;
    public static SSTools.Callback _onBannerAdReady;
    public static SSTools.Callback _onMainAdClosed;

    static void Call(string method) {
        new AndroidJavaClass("StaticInterop").CallStatic(method);
    }

    public static void CallLoadMainAd() { Call("loadMainAd"); }
    public static void CallShowMainAd() { Call("showMainAd"); }
    public static void CallDestroyMainAd() { Call("destroyMainAd"); }
    public static void CallLoadBannerAd() { Call("loadBannerAd"); }
    public static void CallShowBannerAd() { Call("showBannerAd"); }
    public static void CallHideBannerAd() { Call("hideBannerAd"); }
    public static void CallDestroyBannerAd() { Call("destroyBannerAd"); }
    public static void CallShowDetailStorePage() { Call("showDetailStorePage"); }

    public static void OnMainAdReady() {
        if (_onMainAdReady != null) _onMainAdReady();
    }

    public static void OnBannerAdReady() {
        if (_onBannerAdReady != null) _onBannerAdReady();
    }

    public static void OnMainAdClosed() {
        if (_onMainAdClosed != null) _onMainAdClosed();
    }
}
