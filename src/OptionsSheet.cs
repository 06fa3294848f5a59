/*
 * Shows and edits the player's settings: volumes, input mode, graphics quality, gearbox, traffic
 * and a low-memory flag, plus unlock and reset actions shown only when PTSGlobals.Beta is set.
 * ActivateSheet copies the stored values into the widgets. The change callbacks write back into
 * the local player only while the sheet is visible and mark it changed. DeactivateSheet then
 * applies a changed quality level and saves once.
 */
using UnityEngine;

public class OptionsSheet : MenuSheet
{
	public UISlider Music;
	public UISlider SoundFx;	
	public UIToggle[] PlayerInput;
	public UIToggle[] Quality;
	public UIToggle[] Gearbox;
	public UIToggle Force512;
	public UIToggle Traffic;
	public GameObject Development;
	/// <summary>
	/// Set by any change callback; DeactivateSheet saves only when it is true.
	/// </summary>
	private bool _changed;
	private AudioSource _menuAudio;
	/// <summary>
	/// Quality at the time the sheet opened, so DeactivateSheet touches QualitySettings only when
	/// the quality actually changed.
	/// </summary>
	private PTSQuality _quality;

	protected override void Start ()
	{
		base.Start ();		
		Development.SetActive(PTSGlobals.Beta);
	}
	
	protected override void Update ()
	{
		base.Update ();
	}
	
	public override void ActivateSheet ()
	{
		base.ActivateSheet ();
		Music.value = _local.MusicVolume;
		SoundFx.value = _local.SoundFxVolume;
		PlayerInput [(int)_local.InputMode].value = true;
		Quality[(int)_local.GameQuality].value = true;
		// When no gearbox has been chosen, the first gearbox toggle is shown as selected.
		if(_local.Gearbox==GearboxType.eNone) {
			Gearbox[0].value=true;
		}
		else
			Gearbox[(int)_local.Gearbox].value=true;
		_quality = _local.GameQuality;
		Force512.value = PTSGlobals.Force512MB;
		// The traffic toggle is inverted: checked means traffic is off.
		Traffic.value = !_local.Traffic;
	}
	
	public override void DeactivateSheet ()
	{
		base.DeactivateSheet ();
		if (_changed) {
			if(_quality!=_local.GameQuality) {
				int level = 1;	// High
				// Quality eLow maps to Unity quality level 0, and every other value maps to level
				// 1.
				if(_local.GameQuality == PTSQuality.eLow) level = 0;	// Low
				QualitySettings.SetQualityLevel(level,true);
			}
			_local.Save (_data);			
		}
	}
	
	#region Option Changed Callbacks
	public void OnMusicVolumeChanged ()
	{
		if (_sheetVisible) {
			_changed = true;
			_local.MusicVolume = UIProgressBar.current.value;
			// The menu music source is disabled once volume drops to 0.01 or below, not just
			// muted.
			GetMenuAudio().volume=_local.MusicVolume; GetMenuAudio().enabled=_local.MusicVolume>0.01f;
		}
	}
	
	public void OnSoundFXVolumeChanged ()
	{
		if (_sheetVisible) {
			_changed = true;
			_local.SoundFxVolume = UIProgressBar.current.value;
		}
	}
	
	#endregion
	
	public void OnUnlockAll ()
	{
		// Sets player XP to one more than the last vehicle's unlock cost, and opens missions 0 to
		// 11 on every level by setting MaxMission to 11.
		_local.XP = _data.Vehicles[_data.Vehicles.Length-1].UnlockCost+1;
		foreach (VehicleProperties vehicle in _data.Vehicles) {
			vehicle.XP = 5000;	// Max Value for one upgrade
			foreach (LevelProperties level in vehicle.Levels) {
				level.MaxMission = 11;
				level.ActiveMission = 0;
			}
		}
		_local.Save (_data);
	}
	
	public void OnUnlockCars ()
	{
		_local.XP = _data.Vehicles[_data.Vehicles.Length-1].UnlockCost+1;
		foreach (VehicleProperties vehicle in _data.Vehicles) {
			vehicle.XP = 5000;	// Max Value for one upgrade
		}
		_local.Save (_data);
	}
	
	public void OnUnlockLevels ()
	{
		foreach (VehicleProperties vehicle in _data.Vehicles) {
			foreach (LevelProperties level in vehicle.Levels) {
				level.MaxMission = 11;
				level.ActiveMission = 0;
			}
		}
		_local.Save (_data);
	}
	
	public void OnResetGame ()
	{		
		// Wipes every PlayerPrefs key and quits, so the next launch starts with no stored progress
		// or settings.
		PlayerPrefs.DeleteAll();
		PlayerPrefs.Save();
		Application.Quit ();
	}
	
	public void OnForce512 ()
	{
		// Writes the global flag directly; it does not set _changed and is not saved by this
		// sheet.
		PTSGlobals.Force512MB = UIToggle.current.value;
	}

	public void OnResetArchievements ()
	{	
		AchievementManager.Instance.Clear();
		_local.Save(_data);
		Application.Quit();
	}
	
	public void OnPlayerInputChanged ()
	{
		if (!UIToggle.current.value)
			return;
		if (!_sheetVisible)
			return;
		// Each toggle carries a Tag whose IntValue is the enum value and whose StringValue is the
		// message to show.
		Tag tag = UIToggle.current.GetComponent<Tag> ();
		_local.InputMode = (InputMode)tag.IntValue;
		_manager.Notification.Add (tag.StringValue);
		_changed = true;
	}
	
	public void OnGameQualityChanged ()
	{
		if (!UIToggle.current.value)
			return;
		if (!_sheetVisible)
			return;
		Tag tag = UIToggle.current.GetComponent<Tag> ();
		_local.GameQuality = (PTSQuality)tag.IntValue;
		_manager.Notification.Add (tag.StringValue);
		_changed = true;
	}	

	public void OnGearboxChanged ()
	{
		if (!UIToggle.current.value)
			return;
		if (!_sheetVisible)
			return;
		Tag tag = UIToggle.current.GetComponent<Tag> ();
		_local.Gearbox = (GearboxType)tag.IntValue;
		_manager.Notification.Add (tag.StringValue);
		_changed = true;
	}
	
	private AudioSource GetMenuAudio ()
	{
		// Finds the object named "_GameManager_" once and caches its AudioSource for later volume
		// changes.
		if (_menuAudio == null)
			_menuAudio = GameObject.Find ("_GameManager_").GetComponent<AudioSource> ();
		return _menuAudio;
	}

	public void OnTrafficChanged ()
	{
		if (!_sheetVisible)
			return;
		_changed = true;
		_local.Traffic = !UIToggle.current.value;
		if(_local.Traffic)
			_manager.Notification.Add ("交通'开'");
		else
			_manager.Notification.Add ("交通'关'");
	}
}
