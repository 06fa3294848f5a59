/*
 * Options sheet for steering sensitivity, with a button that opens the privacy policy URL;
 * settings are saved only when leaving through the previous button after a change.
 */
using UnityEngine;

public class AdvOptionsSheet : MenuSheet
{
	public UISlider SteeringSensitivity;
	public UILabel SensitivityLbl;
	public UISlider Difficulty;
	public UILabel DifficultyLbl;

	bool _changed;

	public override void OnFadeInStarted()
	{
		base.OnFadeInStarted();
		// The slider's 0–1 range maps to a sensitivity of 0–2, so a sensitivity of 1.0 puts the
		// slider at 0.5 and the label at 100%.
		SteeringSensitivity.value = _local.SSensitivity / 2f;
		SensitivityLbl.text = (_local.SSensitivity * 100f).ToString("N") + "%";
		_changed = false;
	}

	public void OnSensitivityChanged()
	{
		float v = UIProgressBar.current.value;
		SensitivityLbl.text = (v * 200f).ToString("N") + "%";
		_local.SSensitivity = v * 2f;
		_changed = true;
	}

	public void OnDifficultyChanged()
	{
	}

	public override void OnPrevButton()
	{
		// Saved before the base handling runs, and only when a slider change was made since
		// fade-in.
		if (_changed) _local.Save(_data);
		base.OnPrevButton();
	}

    public void OnPrivacyPolicyButton()
    {
		Application.OpenURL(PTSGlobals.PRIVACY_URL);
    }

}
