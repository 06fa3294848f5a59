/*
 * Shows or hides a car item's shop overlay by driving its alpha tween forward or in reverse.
 */
using UnityEngine;

public class CarItem : MonoBehaviour
{
	public TweenAlpha TweenShop;
	public UIButton ShopButton;
	public UITexture Tex;

	public void ShowShop(bool show, bool instant = false)
	{
		if (show)
		{
			// Instant mode sets the tween value outright, 1 for shown and 0 for hidden, instead of
			// playing it.
			if (instant)
			{
				TweenShop.value = 1;
			}
			else
			{
				TweenShop.PlayForward();
			}
		}
		else
		{
			if (instant)
			{
				TweenShop.value = 0;
			}
			else
			{
				TweenShop.PlayReverse();
			}
		}
	}
}
