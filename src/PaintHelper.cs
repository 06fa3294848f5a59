/*
 * Drives one paint-choice button: Initialize shows it as locked or as the paint's sprite, and
 * passes the chosen toggle state. Checking the toggle hands this helper to the owner's callback,
 * and pressing a locked button posts a message about how to unlock it.
 */
using System;
using UnityEngine;
public class PaintHelper : MonoBehaviour
{
	public UISprite Background;
	public UISprite Face;
	
	private int _idx;
	private bool _locked;
    private UIButton _button;
	private SSNotification _notification;
	private PaintProperties _paintprops;
	private SSTools.CallbackArg _selectedCallback=null;
	public int Index{get{return _idx;}}
	public bool Locked{get{return _locked;}}
	public PaintProperties PaintProps{get{return _paintprops;}}
	
	public void Initialize(SSNotification notification, PaintProperties pp, bool locked, bool selected, int idx, SSTools.CallbackArg selectedCallback)
	{		
		_selectedCallback = selectedCallback;
		_paintprops = pp;
		_notification = notification;
		_idx = idx;
        if (_button == null)
            _button = GetComponent<UIButton>();
        if (locked)
        {
            Background.spriteName = "LockedButton";
            Face.spriteName = "Padlock";
            _button.isEnabled=false;
        }        
        else
        {
			Background.spriteName = pp.SpriteName;
            _button.isEnabled = true;
        }		
		// The toggle is checked only for a selected paint that is also unlocked, and the padlock
		// face shows only when locked.
		GetComponent<UIToggle>().value = selected && !locked;
		Face.gameObject.SetActive(locked);
		_locked = locked;		
	}

	public void OnLockClicked()
    {
		// If the player's XP already covers the vehicle's unlock cost, shows the XP still needed
		// for the paint. Example: paint cost 1500 and vehicle XP 900 gives "600 XP to unlock!".
		if(LocalPlayer.Instance().XP>=_paintprops.Vehicle.UnlockCost)
		{
			int xp = _paintprops.UnlockCost-_paintprops.Vehicle.XP;
			_notification.Add(xp.ToString() + " XP to unlock!");
		}
		else
			_notification.Add("Unlock vehicle first!");
    }

	public void OnPaintSelected()
	{
		if(UIToggle.current.value && _selectedCallback!=null)
			_selectedCallback(this);
	}
}
