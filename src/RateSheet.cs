/*
 * Offers a store rating: Next opens the store page when the sheet deactivates and grants 200 XP
 * the first time. Prev marks the player as rated without the reward.
 */
using UnityEngine;

public class RateSheet : MenuSheet
{
	private bool _startRating=false;

	public override void OnNextButton ()
	{
		base.OnNextButton();
		_startRating = true;
	}
	
	public override void OnPrevButton ()
	{
		_local.Rated = true;
		_local.Save(_data);
		base.OnPrevButton ();
	}

    public override void OnFadeInCompleted()
    {
        base.OnFadeInCompleted();
        _manager.Notification.Add("Receive +200 XP!");
    }

	public override void DeactivateSheet ()
	{
		base.DeactivateSheet ();
		if(_startRating) {
			_startRating = false;
			// The Rated flag makes the 200 XP reward a one-time grant.
			if(!_local.Rated) {
				_local.Rated = true;
				_local.XP+=200;
				_local.Save(_data);
			}
			StaticInterop.CallShowDetailStorePage();
		}
	}
}
