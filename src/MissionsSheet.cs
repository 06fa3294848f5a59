/*
 * Drives a mission-selection menu for the current vehicle, rebuilding one scrolling page of
 * mission buttons per level each time the sheet opens. ActivateSheet rebuilds the grid,
 * RefreshData binds each button to its mission and lock state, and a coroutine centers the saved
 * active level a frame later. While the panel scrolls, OnMove finds the level nearest the view
 * center, makes it the vehicle's ActiveLevel and scales the header widgets. When centering
 * settles, OnCenterLevel enables or disables the Next, day/night and weather buttons. The mission,
 * day/night and weather buttons write into the shared vehicle, level and local-player objects that
 * OnNextButton saves.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MissionsSheet : MenuSheet
{
	public UICenterOnChild CoC;
	public UIButton NextButton;
	public UILabel LevelName;
	public UIButton DayNightBtn;
	public UISprite DayNightSprite;
	public UIButton WeatherBtn;
	public UISprite WeatherSprite;
	public GameObject[] BackGroundVehicles;
	public SelectInputSheet InputSheet;
	public GearboxSheet Gearbox;
	public GameObject LevelItemPrefab;
	
	private UIPanel _panel;
	private Transform _transf;
	private List<Transform> _levels;
	private VehicleProperties _vehicle;

	/// <summary>
	/// Subscribes to panel clipping moves and to the end of centering once, so every later scroll
	/// and snap reaches OnMove and OnCenterLevel.
	/// </summary>
	protected override void Awake ()
	{
		base.Awake ();
		_transf = transform;
		_panel = NGUITools.FindInParents<UIPanel> (CoC.gameObject);
		_panel.onClipMove += new UIPanel.OnClippingMoved (OnMove);
		CoC.onFinished += new SpringPanel.OnFinished (OnCenterLevel);
	}
	
	public override void ActivateSheet ()
	{
		base.ActivateSheet ();
		// All background vehicles are hidden first, so only the one picked below stays visible.
		for (int c=0; c<BackGroundVehicles.Length; c++) {			
			BackGroundVehicles[c].SetActive(false);
		}
		UIGrid grid = CoC.GetComponent<UIGrid>();
		_levels = grid.GetChildList ();
		// Old level pages are destroyed immediately rather than deferred, so the child list read
		// after Reposition holds only the new pages.
		foreach (Transform child in _levels) {
			DestroyImmediate(child.gameObject);
		}
		VehicleProperties vehicle = _data.GetVehicle(_local.VehicleID);
		// One page per level, so page index i in _levels lines up with vehicle.Levels[i], which
		// RefreshData and OnCenterLevel rely on.
		foreach(LevelProperties lp in vehicle.Levels)
			NGUITools.AddChild (grid.gameObject, LevelItemPrefab);
		// The background is picked from the first mission of the first level: eBus shows entry 0,
		// eTaxi entry 1, any other mode entry 2.
		GameMode bg =vehicle.Levels[0].LevelData.Missions[0].Mode;
		BackGroundVehicles[ bg == GameMode.eBus ? 0 : bg == GameMode.eTaxi ? 1 : 2].SetActive(true);
		grid.Reposition();
		_levels = grid.GetChildList ();
		RefreshData ();
		// Centering is deferred so it runs after the frame in which the grid was rebuilt and
		// repositioned.
		StartCoroutine (InitialSelectMission ());
	}	
	
	/// <summary>
	/// Binds every mission button on every page to its mission, then refreshes the header for the
	/// active level. Page i reads _vehicle.Levels[i], and button ii reads Missions[ii].
	/// </summary>
	public void RefreshData ()
	{
		_vehicle = _data.GetVehicle (_local.VehicleID);
		for (int i = 0; i < _levels.Count; i++) {			
			WidgetHelper widgets = _levels [i].GetComponent<WidgetHelper> ();
			LevelProperties lvlProps = _vehicle.Levels [i];
			for (int ii = 0; ii < widgets.Objects.Length; ii++) {
				MissionHelper mission = widgets.Objects [ii].GetComponent<MissionHelper> ();
				mission.OnCheckedCallback = new SSTools.Callback (OnMissionSelected);
				mission.Mission = lvlProps.LevelData.Missions [ii];
				mission.MissionIdx = ii;
				mission.Level = i;
				UIButton button = mission.GetComponent<UIButton> ();
				// A mission is locked when its index passes MaxMission or the whole level is
				// locked; with MaxMission 2, buttons 0 to 2 are open and 3 onward are locked.
				bool locked = (lvlProps.MaxMission < ii || lvlProps.Locked);
				mission.Locked.SetActive (locked);
				mission.NumberLabel.gameObject.SetActive (!locked);
				// Custom missions show "Build!", free-drive missions show "Free!", and all others
				// show their 1-based number.
				if (mission.Mission.Custom)
					mission.NumberLabel.text = "Build!";
				else if(mission.Mission.Mode==GameMode.eFreedrive)
					mission.NumberLabel.text="Free!";
				else
					mission.NumberLabel.text = (ii + 1).ToString ();
				button.isEnabled = !locked;
                if (locked)
                    mission.Background.spriteName = "LockedButton";
                else
                    mission.Background.spriteName = "Button_128";
			}
			// Update Active VehicleProperties LevelProperties Buttons
			if (_vehicle.ActiveLevel == i) {
				UpdateLevelMissions (lvlProps);				
			}
		}
	}
	
	public override void DeactivateSheet ()
	{
		base.DeactivateSheet ();
		if (_manager)
			_manager.Notification.CancelActiveMessage (true);
	}
	
	private IEnumerator InitialSelectMission ()
	{
		// Waits until the end of the frame so the repositioned grid is in place before CenterOn
		// runs.
		yield return new WaitForEndOfFrame ();
		CoC.CenterOn (_levels [_vehicle.ActiveLevel]);
	}
	
	/// <summary>
	/// Finds the level page closest to the middle of the panel's clip area and passes a weight to
	/// OnUpdateScrollWeights. The weight is 1 when a page is centered and falls to 0 half a
	/// page-spacing away.
	/// </summary>
	private void OnMove (UIPanel panel)
	{
		Vector3[] wc = _panel.worldCorners;
		// Corners 0 and 2 are opposite corners, so their midpoint is the center of the visible
		// area.
		Vector3 center = Vector3.Lerp (wc [0], wc [2], 0.5f);
		// Half the spacing between the first two pages is the distance at which the weight reaches
		// zero.
		float wlen = _levels[1].position.x - _levels[0].position.x;
		wlen /= 2f;
		// Reset
		int closest = -1;
		// Squared distances are enough to pick the nearest page; the real distance is taken only
		// for the winner.
		float smallest = float.MaxValue;
		for (int i = 0; i < _levels.Count; i++) {
			Transform lvl = _levels [i];
			float d = (center - lvl.position).sqrMagnitude;
			if (smallest > d) {
				smallest = d;
				closest = i;
			}
		}
		if (closest >= 0) {
			smallest = (center - _levels [closest].position).magnitude;
			// Example: with pages 400 units apart, wlen is 200, and a page 50 units from center
			// gives 1 - 50/200 = 0.75.
			OnUpdateScrollWeights (closest, 1.0f - (smallest / wlen));
		}
	}
	
	private void OnUpdateScrollWeights (int closest, float f)
	{
		// ActiveLevel follows the nearest page while dragging, so the header shows that level
		// before the spring settles.
		if (closest != _vehicle.ActiveLevel) {
			_vehicle.ActiveLevel = closest;
			UpdateLevelMissions (_vehicle.GetActiveLevel());			
		}
		// Scaling happens only for a positive weight, so the widgets are never given a zero or
		// negative scale.
		if(f>0) {
			// Sanity Fix for ScaleXY breaking
			LevelName.transform.localScale = new Vector3(f,f,1f);
			DayNightBtn.transform.localScale = new Vector3(f,f,1f);
			WeatherBtn.transform.localScale = new Vector3(f,f,1f);
		}
	}

	/// <summary>
	/// Runs when centering finishes. It finds the centered page, makes it active only if the level
	/// is playable (MaxMission at least 0 and not locked), and sets the button states to match.
	/// </summary>
	private void OnCenterLevel ()
	{
		for (int i = 0; i < _levels.Count; i++) {
			Transform lvl = _levels [i];
			if (lvl.gameObject == CoC.centeredObject) {
				LevelProperties lp = _vehicle.Levels [i];
				if (lp.MaxMission >= 0 && !lp.Locked) {
					if (_vehicle.ActiveLevel != i) {
						_vehicle.ActiveLevel = i;
						_manager.Notification.CancelActiveMessage(true);					
					}
					NextButton.isEnabled = true;
					DayNightBtn.isEnabled = true;
					// The weather button stays disabled on level ID 4, which SetWeatherIcon always
					// shows as rain.
					WeatherBtn.isEnabled = (lp.LevelID!=4);
				} else {
					_manager.Notification.CancelActiveMessage (true);
					NextButton.isEnabled = false;
					DayNightBtn.isEnabled = false;
					WeatherBtn.isEnabled = false;
				}
				UpdateLevelMissions (lp);
			}
		}
	}

	/// <summary>
	/// Refreshes the header for a level. The toggle is looked up on the page at
	/// _vehicle.ActiveLevel, so callers make the passed level the active one before calling, except
	/// for locked levels, which skip that part.
	/// </summary>
	private void UpdateLevelMissions (LevelProperties level)
	{
		LevelName.text = level.LevelData.Name;
		if (!level.Locked) {
			WidgetHelper widgets = _levels [_vehicle.ActiveLevel].GetComponent<WidgetHelper> ();
			UIToggle toggle = widgets.Objects [level.ActiveMission].GetComponent<UIToggle>();
			// The saved ActiveMission is checked only if it is unlocked, that is, not past
			// MaxMission.
			toggle.value = (level.MaxMission >= level.ActiveMission);
		}
		DayNightBtn.gameObject.SetActive (level.DayNight);
		// Level ID 2, which OnNextButton sends to the training track, has no weather button.
		WeatherBtn.gameObject.SetActive (level.LevelID!=2);
		SetDayNightIcon (level);
		SetWeatherIcon ();
	}
	
	/// <summary>
	/// DayTime 0, 1 and 2 map to the auto, day and night sprites; any other value, or a level
	/// without DayNight, leaves the sprite as it was.
	/// </summary>
	private void SetDayNightIcon (LevelProperties level)
	{
		if (level.DayNight) {
			switch (level.DayTime) {
			case 0:
					DayNightSprite.spriteName = "Time_Auto";
				break;
			case 1:
					DayNightSprite.spriteName = "Time_Day";
				break;
			case 2:
					DayNightSprite.spriteName = "Time_Night";
				break;
			}
		}
	}
	
	private void OnMissionSelected ()
	{
		// Toggles also fire when they are unchecked; only the newly checked mission is handled.
		if (!UIToggle.current.value)
			return;		
		MissionHelper mission = UIToggle.current.GetComponent<MissionHelper> ();		
		_vehicle.Levels [mission.Level].ActiveMission = mission.MissionIdx;
		if (_vehicle.ActiveLevel != mission.Level) {
			// Picking a mission on another level scrolls that level's page to the center.
			CoC.CenterOn (mission.transform.parent);
		}
		_vehicle.ActiveLevel = mission.Level;
		_local.ActiveMission = mission.Mission;
		// The chosen mission becomes the local player's active mission with Success reset to
		// false.
		_local.ActiveMission.Success = false;
		if (mission.Mission.Custom)
			_manager.Notification.Add ("Build your own custom route!");
		else if (mission.Mission.Mode == GameMode.eBus) {
			// Bus and taxi messages use the singular form only when MaxStops is exactly 1.
			if (mission.Mission.MaxStops == 1)
				_manager.Notification.Add (mission.Mission.MaxStops.ToString () + " bus stop!");
			else
				_manager.Notification.Add (mission.Mission.MaxStops.ToString () + " bus stops!");
		} else if (mission.Mission.Mode == GameMode.eTaxi) {
			if (mission.Mission.MaxStops == 1)
				_manager.Notification.Add (mission.Mission.MaxStops.ToString () + " taxi customer!");
			else
				_manager.Notification.Add (mission.Mission.MaxStops.ToString () + " taxi customers!");
		} else if (mission.Mission.Mode == GameMode.eRace) {
			_manager.Notification.Add ("及时到达终点!");
		} else if (mission.Mission.Mode == GameMode.eFreedrive) {
			_manager.Notification.Add (" Free-driving!");
		}
	}

	public override void OnNextButton ()
	{
		// Does nothing while the active level is locked or its chosen mission is past MaxMission.
		if (_vehicle.GetActiveLevel ().Locked)
			return;	

		if (_vehicle.GetActiveLevel ().ActiveMission > _vehicle.GetActiveLevel ().MaxMission)
			return;						

		_local.Save (_data);
		// Level ID 2 loads the training track scene; every other level loads the main world.
		PTSGlobals.NextLevelName = _vehicle.GetActiveLevel ().LevelID == 2 ? "TrainingTrack" : "IW_World";
		// A player with zero XP goes to input selection first. Otherwise a player with no gearbox
		// choice goes to the gearbox sheet, which is told to return here. Only when neither
		// applies does the normal next step run.
		if (_local.XP == 0 && InputSheet != null)
			_manager.ActivateSheet (InputSheet);
		else if (_local.Gearbox == GearboxType.eNone) {
			Gearbox.PrevSheet = this;
			_manager.ActivateSheet (Gearbox);
		} else
			base.OnNextButton();				
	}
	
	public void OnDayNightButton ()
	{
		LevelProperties lp = _vehicle.GetActiveLevel ();
		if (lp.ActiveMission > lp.MaxMission)
			return;
		// Cycles DayTime 0 → 1 → 2 → 0, announces the new mode and updates the icon.
		if (lp.DayTime == 2)
			lp.DayTime = 0;
		else
			lp.DayTime++;
		switch (lp.DayTime) {
		case 0:
			_manager.Notification.Add ("自动昼/夜");
			break;
		case 1:
			_manager.Notification.Add ("一直白天");
			break;
		case 2:
			_manager.Notification.Add ("一直夜晚");
			break;
		}
		SetDayNightIcon(lp);
	}
	
	public void OnWeatherButton ()
	{
		LevelProperties lp = _vehicle.GetActiveLevel ();
		if (lp.ActiveMission > lp.MaxMission)
			return;
		// Weather is a single player-wide flag, not per level, and is flipped on each press.
		_local.Weather = !_local.Weather;
		if (_local.Weather)
			_manager.Notification.Add ("允许下雨");
		else
			_manager.Notification.Add ("不允许下雨");
		SetWeatherIcon ();
	}
	
	/// <summary>
	/// Level ID 4 always shows the rain sprite and keeps the button disabled, whatever the player's
	/// weather flag says.
	/// </summary>
	protected void SetWeatherIcon ()
	{
		LevelProperties lp = _vehicle.GetActiveLevel ();
		WeatherBtn.isEnabled = (lp.LevelID!=4);
		if (_local.Weather || lp.LevelID==4)
			WeatherSprite.spriteName = "Rain_Button";
		else
			WeatherSprite.spriteName = "Clouds_Button";
	}
}
