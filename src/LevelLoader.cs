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

	AsyncOperation _an;
	LocalPlayer _local;
	float _loadStart;

	void Awake()
	{
		_local = LocalPlayer.Instance();
		if (LoadingLight) LoadingLight.intensity = 0;
		// On low quality, tall screens drop to 720 lines at the same aspect, e.g. 2400x1080
		// becomes 1600x720.
		if (_local.GameQuality == PTSQuality.eLow && Screen.height >= 1080) {
			float fa = (float)Screen.width / (float)Screen.height;
			Screen.SetResolution(Mathf.RoundToInt(720 * fa), 720, true);
		}
		// The load waits half a second so this screen can draw; Update starts it once Time.time
		// passes this mark, then zeroes the mark.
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
		// Awake always leaves _loadStart above zero, so loading normally starts from Update.
		if (_loadStart == 0)
		{
			_an = SceneManager.LoadSceneAsync(PTSGlobals.NextLevelName);
			PTSGlobals.NextLevelName = null;
		}
		Application.backgroundLoadingPriority = ThreadPriority.Low;
		// The int form of Random.Range excludes its max, so every hint can be picked; an empty
		// HintTexts throws.
		Hint.text = HintTexts[UnityEngine.Random.Range(0, HintTexts.Length)];
	}

	void Update()
	{
		if (null != _an)
		{
			ProgressLabel.text = "加载中... " + Mathf.RoundToInt(_an.progress * 100f).ToString() + "%" ;
			if (LoadingLight) LoadingLight.intensity = _an.progress;
		}
		else	ProgressLabel.text = "加载中... 0%";

		if (_loadStart > 0 && _loadStart < Time.time)
		{
			_an = Application.LoadLevelAsync(PTSGlobals.NextLevelName);
			PTSGlobals.NextLevelName = null;
			_loadStart = 0;
		}
	}

	void OnDestroy()
	{
	}
}
