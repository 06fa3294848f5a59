/// <summary>
/// Rewarded videos and the offer wall from the IronSource SDK. Availability is reported as
/// object[] {videoReady, wallReady} and a watched video's reward as a boxed int.
/// </summary>
public class IronSourceAd : AdOffers
{
	public override void Initialize(string userid, SSTools.CallbackArg onAvailabilityChanged = null)
	{
		// The base call comes first, and the SDK is reached only after it.
		base.Initialize(userid, onAvailabilityChanged);
		// Handlers are added only while _init is false, so a second Initialize does not subscribe
		// them again and make each event run twice. The user id is still set on every call.
		if (!_init)
		{
			IronSourceEvents.onRewardedVideoAvailabilityChangedEvent += OnAvailabilityChanged;
			IronSourceEvents.onRewardedVideoAdRewardedEvent += OnVideoRewarded;
			IronSourceEvents.onRewardedVideoAdShowFailedEvent += OnVideoFailed;
			IronSourceEvents.onOfferwallAvailableEvent += OnAvailabilityChanged;
			IronSourceEvents.onOfferwallClosedEvent += OnWallClosed;
			_init = true;
		}
		IronSource.Agent.setUserId(userid);
	}

	public override void UnInitialize()
	{
		IronSourceEvents.onRewardedVideoAvailabilityChangedEvent -= OnAvailabilityChanged;
		IronSourceEvents.onRewardedVideoAdRewardedEvent -= OnVideoRewarded;
		IronSourceEvents.onRewardedVideoAdShowFailedEvent -= OnVideoFailed;
		IronSourceEvents.onOfferwallAvailableEvent -= OnAvailabilityChanged;
		IronSourceEvents.onOfferwallClosedEvent -= OnWallClosed;
		// Clearing the flag lets a later Initialize subscribe the handlers again.
		_init = false;
		base.UnInitialize();
	}

	/// <summary>
	/// Before Initialize this returns false without asking the SDK.
	/// </summary>
	public override bool IsVideoReady() { return _init && IronSource.Agent.isRewardedVideoAvailable(); }

	public override void ShowVideo(SSTools.CallbackArg success, SSTools.Callback fail)
	{
		// The base call runs before the SDK is asked to show the video and can raise a reward or
		// failure event.
		base.ShowVideo(success, fail);
		IronSource.Agent.showRewardedVideo();
	}

	public override bool IsWallReady() { return _init && IronSource.Agent.isOfferwallAvailable(); }

	public override void ShowWall(SSTools.CallbackArg onCompleted)
	{
		base.ShowWall(onCompleted);
		IronSource.Agent.showOfferwall();
	}

	public override void OnPause(bool pause) { IronSource.Agent.onApplicationPause(pause); }

	void OnAvailabilityChanged(bool available)
	{
		// The bool argument is ignored and both flags are read again, whichever event fired. For
		// example, the wall becoming available sends {videoReady, true}.
		if (_onAvailabilityChanged != null) _onAvailabilityChanged(new object[] { IsVideoReady(), IsWallReady() });
	}

	void OnWallClosed()
	{
		// Closing the wall reports completion with a null argument, whatever happened inside it.
		if (_onWallCompleted != null) _onWallCompleted(null);
	}

	void OnVideoRewarded(IronSourcePlacement placement)
	{
		// The amount is added to the running total and also passed to the callback as the boxed
		// int.
		_totalCredits += placement.getRewardAmount();
		if (_onVideoSuccess != null) _onVideoSuccess(placement.getRewardAmount());
	}

	void OnVideoFailed(IronSourceError error)
	{
		if (_onVideoFailed != null) _onVideoFailed();
	}
}
