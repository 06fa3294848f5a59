/*
 * Checks the local player's ad and purchase paths. Ads reach the Android plugin, whose calls
 * AndroidJavaObject records, only after a load and its ready callback. Delivered products come out
 * of GetPurchase oldest first until they are removed. The Flags bits decide ads and double XP.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

public class AdsAndPurchaseTests {
    public AdsAndPurchaseTests() {
        // xUnit builds a new instance for each test, so every test starts from a fresh TestHost.
        TestHost.Start();
    }

    [Fact]
    public void AdsGoThroughThePluginAndShowOnlyWhenReady() {
        LocalPlayer local = LocalPlayer.Instance();
        local.ShowMainAd();
        local.ShowBannerAd();
        // Nothing has been loaded yet, so neither show call reaches the plugin.
        Assert.Empty(AndroidJavaObject.Calls);

        local.LoadMainAd();
        StaticInterop.OnMainAdReady();
        local.ShowMainAd();
        StaticInterop.OnMainAdClosed();
        Assert.False(local.MainAdReady);
        // Closing cleared MainAdReady, so this show adds no call, and the expected list holds only
        // one showMainAd.
        local.ShowMainAd();

        local.LoadBannerAd();
        StaticInterop.OnBannerAdReady();
        local.ShowBannerAd(true);
        local.ShowBannerAd(false);

        // A hide comes between loadBannerAd and the first show, after the ready callback. The true
        // and false arguments then give one show and one hide.
        Assert.Equal(new List<string> {
            "StaticInterop.loadMainAd", "StaticInterop.showMainAd", "StaticInterop.destroyMainAd",
            "StaticInterop.loadBannerAd", "StaticInterop.hideBannerAd", "StaticInterop.showBannerAd", "StaticInterop.hideBannerAd"
        }, AndroidJavaObject.Calls);
    }

    [Fact]
    public void DeliveredPurchasesQueueInOrder() {
        LocalPlayer local = LocalPlayer.Instance();
        IAPManager.Instance.Initialize(local);
        Assert.True(PTSGlobals.BillerReady);
        // Before any delivery the queue is empty and GetPurchase gives null.
        Assert.Null(local.GetPurchase());

        Product first = new Product("noads");
        Product second = new Product("doublexp");
        UnityPurchasing.Deliver(first);
        UnityPurchasing.Deliver(second);
        Assert.Same(first, local.GetPurchase());
        local.RemovePurchase(first);
        Assert.Same(second, local.GetPurchase());
        local.RemovePurchase(second);
        Assert.Null(local.GetPurchase());
    }

    [Fact]
    public void AdsOnlyWithoutFlagsAndDoubleXPOnFlag8() {
        LocalPlayer local = LocalPlayer.Instance();
        Assert.True(local.IsAds());
        Assert.False(local.IsDoubleXP());
        local.Flags = 2;
        Assert.False(local.IsAds());
        Assert.False(local.IsDoubleXP());
        // Flags 10 sets bits 8 and 2. The assertions expect bit 2 alone to turn ads off and bit 8
        // to add double XP.
        local.Flags = 8 | 2;
        Assert.True(local.IsDoubleXP());
    }
}
