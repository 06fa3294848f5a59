/*
 * Lets a first-time player choose an input mode, then moves on to gearbox selection if no gearbox
 * is set, or else to the normal next sheet.
 */
using UnityEngine;

public class SelectInputSheet : MenuSheet
{
	public UIToggle[] PlayerInput;
	public MenuSheet Gearbox;
	private bool _changed;
	
	protected override void Start ()
	{
		base.Start ();
	}
	
	protected override void Update ()
	{
		base.Update ();
	}
	
	public override void ActivateSheet ()
	{
		base.ActivateSheet ();
		_changed = false;
		PlayerInput [(int)_local.InputMode].value = true;
	}
	
	public void OnPlayerInputChanged ()
	{
		if (!UIToggle.current.value)
			return;
		if (!_sheetVisible)
			return;
		Tag tag = UIToggle.current.GetComponent<Tag> ();
		_local.InputMode = (InputMode)tag.IntValue;
		_manager.Notification.Add (tag.StringValue);
		_changed = true;
	}
	
	public override void OnNextButton ()
	{
		// Saves only if the player picked a different input mode on this sheet.
		if (_changed)
			_local.Save (_data);
		if (_local.Gearbox == GearboxType.eNone) {
			// The gearbox sheet is told to return here when going back.
			Gearbox.PrevSheet = this;
			_manager.ActivateSheet (Gearbox);
		} else
			base.OnNextButton();
	}
}
