/*
 * Animates a number counting from XPBegin toward XPEnd in fixed steps driven by a repeating timer.
 * At each step it updates the label, an optional progress bar and a scale tween, and it calls a
 * completion callback once when the end is reached.
 */
using System;
using static SSTools;
using UnityEngine;
public class ProgressScroller : MonoBehaviour
{
	public UILabel ActiveValue;
	public UISlider Progress;
	public int ProgressBegin;
	public int ProgressEnd;
	public int XPBegin;
	public int XPEnd;
	public bool ShowSign = false;
	
	public float Duration = 5.0f;
	public float StepDuration = 0.25f;
	
	private TweenScale _tws;
	private SSTools.Callback _onCompleted;
	
	/// <summary>
	/// Amount counted so far, relative to XPBegin; the label shows this, not the absolute value.
	/// </summary>
	protected int _current =0;
	protected int _step =0;
	protected vp_Timer _timer;

	public void Awake()
	{
		if(ActiveValue==null) {
			ActiveValue = GetComponent<UILabel>();
		}
		ActiveValue.text = string.Empty;
		_tws = ActiveValue.GetComponent<TweenScale>();
	}
	
	/// <summary>
	/// Splits the total into about Duration/StepDuration steps. Example: total 130, 5 s and 0.25 s
	/// give 20 steps, a step of ceil(6.5) = 7 and ceil(130/7) = 19 timer calls. The last call lands
	/// on 133 and is clamped to 130.
	/// </summary>
	public void PlayProgress(Callback completed=null)
	{	
		_onCompleted = completed;		

		// Calculate Step
		int XPTotal = XPEnd-XPBegin;
		int Steps = Mathf.RoundToInt(Duration/StepDuration);
		_tws.duration = StepDuration;
		// The step is at least 1 in size and takes the sign of the total, so a negative total
		// counts down.
		_step = Mathf.Clamp(Mathf.CeilToInt((float)Mathf.Abs(XPTotal)/(float)Steps),1,int.MaxValue);
		if(XPTotal<0) _step = -_step;
		// Start
		_current = 0;
		_timer = vp_Timer.In(StepDuration, new vp_Timer.Callback(OnStepCompleted),
            Mathf.CeilToInt((float)XPTotal / (float)_step),
            StepDuration
        );
	}
	
	private void OnStepCompleted()
	{
		// Advance XP
		_current += _step;
		// Overshoot in either direction is clamped to the exact end, which is what the completion
		// check below compares against.
		if(_step<0 ? _current+XPBegin<XPEnd : _current+XPBegin>XPEnd) _current = XPEnd-XPBegin;
		// Update UI
		ActiveValue.text = (ShowSign?(_current<0 ? string.Empty : "+") : string.Empty) + _current.ToString();
		UpdateProgress();
		_tws.ResetToBeginning();
		_tws.PlayForward();
		if(_current+XPBegin==XPEnd && _onCompleted!=null) {
			_onCompleted();
			// The callback is cleared after firing, so it runs only once per PlayProgress.
			_onCompleted = null;
		}
	}

	public void Reset()
	{
		if(_timer) _timer.Cancel();
		_current = 0;
		XPBegin = 0;
		XPEnd = 0;
		ActiveValue.text = string.Empty;
		_tws.ResetToBeginning();
		if(Progress) {
			// Shows the bar at ProgressBegin, since _current is now 0.
			Progress.value = Mathf.Clamp01((float)(ProgressBegin+_current)/(float)ProgressEnd);
		}
	}

	protected virtual void UpdateProgress ()
	{
		if (!Progress)
			return;
		// With ProgressEnd at zero, the bar is left untouched.
		if (ProgressEnd == 0)
			return;		
		Progress.value = Mathf.Clamp01 ((float)(ProgressBegin + _current) / (float)ProgressEnd);
	}
}
