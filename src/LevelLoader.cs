/*
 * Loading screen that shows a random hint and loads the scene named in PTSGlobals.NextLevelName
 * asynchronously. It shows percentage progress and brightens LoadingLight as the load advances. On
 * low quality with a screen at least 1080 pixels tall, it lowers the resolution to 720 lines while
 * keeping the aspect ratio. It may also request the main ad when one was flagged for this load.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

public class LevelLoader : MonoBehaviour
{
	public UILabel ProgressLabel;
	public UISprite Picture;
	public string[] Sprites;
	public string[] HintTexts;
	public UILabel Hint;
	public GameObject FntCache;
	public Light LoadingLight;

	AsyncOperation _loadOp;
	LocalPlayer _local;
	float _loadStart;

	void Awake()
	{
		_local = LocalPlayer.Instance();
		if (LoadingLight) LoadingLight.intensity = 0;
		if (_local.GameQuality == PTSQuality.eLow && Screen.height >= 1080) {
			float aspect = (float)Screen.width / (float)Screen.height;
			// For example, 1920x1080 gives an aspect of about 1.778 and a width of 1280 at 720
			// lines.
			Screen.SetResolution(Mathf.RoundToInt(720 * aspect), 720, true);
		}
		// The load is delayed by half a second; Update starts it once Time.time passes this value.
		_loadStart = Time.time + 0.5f;
		if (_local.LoadAdOnLevelLoad)
		{
			_local.LoadAdOnLevelLoad = false;
			if (!_local.MainAdReady && _local.IsAds())
			{
				_local.LoadMainAd();
			}
		}
	}

	void Start()
	{
		if (_loadStart == 0)
		{
			_loadOp = SceneManager.LoadSceneAsync(PTSGlobals.NextLevelName);
			// The name is cleared once consumed, so the next load must set a new one.
			PTSGlobals.NextLevelName = null;
		}
		Application.backgroundLoadingPriority = ThreadPriority.Low;
		Hint.text = HintTexts[UnityEngine.Random.Range(0, HintTexts.Length)];
	}

	void Update()
	{
		if (null != _loadOp)
		{
			ProgressLabel.text = "加载中... " + Mathf.RoundToInt(_loadOp.progress * 100f).ToString() + "%" ;
			// Progress from 0 to 1 also drives the light's intensity, which Awake starts at 0.
			if (LoadingLight) LoadingLight.intensity = _loadOp.progress;
		}
		else	ProgressLabel.text = "加载中... 0%";

		if (_loadStart > 0 && _loadStart < Time.time)
		{
			_loadOp = Application.LoadLevelAsync(PTSGlobals.NextLevelName);
			PTSGlobals.NextLevelName = null;
			// Zero marks the load as started, so Update requests it only once.
			_loadStart = 0;
		}
	}

	void OnDestroy()
	{
	}
}
