/*
 * Menu sheet that offers XP for watching a rewarded video or opening an offer wall, through the
 * player's AdOffers instance. Earned XP collects in _xp, is announced, and is animated on the XP
 * bar; when the animation ends it is added to the player's XP and saved. Any amount still pending
 * when the sheet closes is committed there instead. Button states follow the provider's readiness,
 * both when the sheet opens and whenever the provider reports a change.
 */
using UnityEngine;

public class AdOfferSheet : MenuSheet
{
	public VehicleProgress XP;
	public UIButton VideoBtn;
	public UIButton MoreBtn;
	public UILabel XPValue;
	public MainMenuManager MainMenu;

	float _volume;
	/// <summary>
	/// XP earned but not yet added to the player; reset to zero whenever it is committed.
	/// </summary>
	int _xp;
	AdOffers _ado;

	public override void Initialize(MenuSheetManager mgr, APIManager api, LocalPlayer local, GameDataProperties gd)
	{
		base.Initialize(mgr, api, local, gd);
		_ado = local.AdOffers;
		// Uses the profile's UniqueId when it is non-empty, otherwise the provider's default id.
		_ado.Initialize(!string.IsNullOrEmpty(_local.ActiveProfile.UniqueId) ? _local.ActiveProfile.UniqueId : _ado.GetDefaultUserId(), new SSTools.CallbackArg(onAdAvailabilityChanged));
	}

    void onAdAvailabilityChanged(object arg)
    {
        // Expects an object array whose first two items are bools: video ready, then wall ready.
        object[] ps = arg as object[];
        VideoBtn.isEnabled = (bool)ps[0];
        MoreBtn.isEnabled = (bool)ps[1];
    }

	public void SetReward(int change)
	{
		_xp += change;
		PlayReward();
	}

	public override void ActivateSheet()
	{
		base.ActivateSheet();

		VideoBtn.isEnabled = _ado.IsVideoReady();
		MoreBtn.isEnabled = _ado.IsWallReady();

		XPValue.text = _local.XP.ToString();
		XP.Reset();
		XP.StartProgress(_data, _local, _manager);
	}

	public override void DeactivateSheet()
	{
		base.DeactivateSheet();
		if (_xp > 0)
		{
			_local.XP += _xp;
			_xp = 0;
			_local.Save(_data);
		}
	}

	public void OnVideo()
	{
		if (!_sheetVisible) return;
		// Disabled at once so a second tap cannot start another video; readiness is re-read after
		// the reward animation completes.
		VideoBtn.isEnabled = false;
		_ado.ShowVideo(new SSTools.CallbackArg(OnVideoReward), delegate()
		{
			_manager.Notification.Add("Sorry no more offers, check back soon!", true);
		});
    }

	public void OnWall()
	{
		if (!_sheetVisible) return;
		MoreBtn.isEnabled = false;
		_ado.ShowWall(new SSTools.CallbackArg(delegate(object arg)
		{
			MoreBtn.isEnabled = _ado.IsWallReady();
		}));
	}

	void OnVideoReward(object arg)
	{
		// The argument is the granted XP amount, cast directly to int.
		int conv = (int)arg;
		_xp += conv;
		PlayReward();
	}

	void PlayReward()
	{
		// With nothing pending, there is nothing to announce, animate or commit.
		if (_xp == 0) return;

		_manager.Notification.Add("+" + _xp + " XP", true);
		XP.Reset();
		XP.StartProgress(_data, _local, _manager);
		// The bar restarts from the player's current XP and then animates by the pending amount,
		// so a pending 50 plays as +50.
		XP.XPEnd = _xp;
		XP.PlayProgress(OnPlayRewardCompleted);
	}

	void OnPlayRewardCompleted()
	{
		_local.XP += _xp;
		_xp = 0;
		XPValue.text = _local.XP.ToString();
		_local.Save(_data);
		VideoBtn.isEnabled = _ado.IsVideoReady();
        MoreBtn.isEnabled = _ado.IsWallReady();
	}
}
