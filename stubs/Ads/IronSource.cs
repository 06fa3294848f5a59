// Stand-in for the IronSource rewarded-video and offer wall SDK: there is no ad network here. A
// video or the wall is available when the host (a test) says so (SetRewardedVideo, SetOfferwall);
// showing a video completes at once and rewards the amount the host set; the wall closes at once.
using System;

public class IronSource {
    public static IronSource Agent { get; internal set; } = new IronSource();

    bool _videoAvailable;
    int _rewardAmount;
    bool _wallAvailable;

    public void setUserId(string userId) { }

    public void onApplicationPause(bool paused) { }

    public bool isRewardedVideoAvailable() {
        return _videoAvailable;
    }

    public void showRewardedVideo() {
        if (_videoAvailable) IronSourceEvents.Rewarded(new IronSourcePlacement(_rewardAmount));
        else IronSourceEvents.ShowFailed(new IronSourceError());
    }

    public bool isOfferwallAvailable() {
        return _wallAvailable;
    }

    public void showOfferwall() {
        IronSourceEvents.OfferwallClosed();
    }

    /// <summary>The host's part: whether the ad network has an offer wall.</summary>
    public void SetOfferwall(bool available) {
        _wallAvailable = available;
        IronSourceEvents.OfferwallAvailable(available);
    }

    /// <summary>The host's part: whether the ad network has a video, and what watching it earns.</summary>
    public void SetRewardedVideo(bool available, int rewardAmount) {
        _videoAvailable = available;
        _rewardAmount = rewardAmount;
        IronSourceEvents.AvailabilityChanged(available);
    }
}

public class IronSourcePlacement {
    readonly int _rewardAmount;

    public IronSourcePlacement(int rewardAmount) {
        _rewardAmount = rewardAmount;
    }

    public int getRewardAmount() {
        return _rewardAmount;
    }
}

public class IronSourceError { }

public static class IronSourceEvents {
    public static event Action<bool> onRewardedVideoAvailabilityChangedEvent;
    public static event Action<IronSourcePlacement> onRewardedVideoAdRewardedEvent;
    public static event Action<IronSourceError> onRewardedVideoAdShowFailedEvent;
    public static event Action<bool> onOfferwallAvailableEvent;
    public static event Action onOfferwallClosedEvent;

    internal static void AvailabilityChanged(bool available) {
        if (onRewardedVideoAvailabilityChangedEvent != null) onRewardedVideoAvailabilityChangedEvent(available);
    }

    internal static void Rewarded(IronSourcePlacement placement) {
        if (onRewardedVideoAdRewardedEvent != null) onRewardedVideoAdRewardedEvent(placement);
    }

    internal static void ShowFailed(IronSourceError error) {
        if (onRewardedVideoAdShowFailedEvent != null) onRewardedVideoAdShowFailedEvent(error);
    }

    internal static void OfferwallAvailable(bool available) {
        if (onOfferwallAvailableEvent != null) onOfferwallAvailableEvent(available);
    }

    internal static void OfferwallClosed() {
        if (onOfferwallClosedEvent != null) onOfferwallClosedEvent();
    }

    internal static void Reset() {
        onOfferwallAvailableEvent = null;
        onOfferwallClosedEvent = null;
        onRewardedVideoAvailabilityChangedEvent = null;
        onRewardedVideoAdRewardedEvent = null;
        onRewardedVideoAdShowFailedEvent = null;
    }
}
